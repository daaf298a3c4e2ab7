/*
 * Base for objects that report property changes through INotifyPropertyChanged. Every SetProperty
 * overload leads into the one taking a parameterless callback. That overload skips equal values,
 * writes the field, runs the callback, and then raises PropertyChanged with the caller's member
 * name.
 */
using System.Collections.Generic;
using CommunityToolkit.Diagnostics;

namespace Lantedor.Mobile.Core.Mvvm;

public abstract class Bindable : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// A shared no-op callback, so the two-argument overload can reuse the callback path.
    /// </summary>
    private static readonly System.Action EmptyAction = delegate
    {
    };

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    protected virtual bool SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        return SetProperty(ref storage, value, EmptyAction, propertyName);
    }

    protected virtual bool SetProperty<T>(ref T storage, T value, System.Action onChanged, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        Guard.IsNotNull(onChanged, "onChanged");
        // A value equal to the stored one under the type's default comparer changes nothing, runs
        // no callback and returns false.
        if (EqualityComparer<T>.Default.Equals(storage, value))
        {
            return false;
        }

        storage = value;
        onChanged();
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected bool SetProperty<T>(ref T storage, T value, System.Action<T, T> onChanged, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        Guard.IsNotNull(onChanged, "onChanged");
        // The old value is captured before the field is written, so the callback gets both values.
        // For example, changing 3 to 5 calls onChanged(3, 5).
        var oldValue = storage;
        return SetProperty(ref storage, value, () => onChanged(oldValue, value), propertyName);
    }

    protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
        Guard.IsNotNull(e, "e");
        PropertyChanged?.Invoke(this, e);
    }
}
