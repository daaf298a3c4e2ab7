/*
 * Describes an action supplied from outside a module. It has display text, an icon, several
 * colors, enabled and visible flags, an async command taking a TContext, and a Guid identity. It
 * also raises property changes and is disposable.
 */
using System;
using Lantedor.Client.Enums;
using Lantedor.Mobile.Core.Commands;
using System.ComponentModel;

namespace Lantedor.Mobile.Core.Mvvm
{
    public interface IExternalModuleAction<TContext> : IDisposable, INotifyPropertyChanged
    {
        string DisplayText { get; }
        Microsoft.Maui.Graphics.Color DisplayTextColor { get; }

        Icons Icon { get; }
        Microsoft.Maui.Graphics.Color IconColor { get; }
        Microsoft.Maui.Graphics.Color BackgroundColor { get; }

        bool IsEnable { get; }
        bool IsVisible { get; }

        IAsyncCommand<TContext> Command { get; }

        Guid Id { get; }
    }
}
