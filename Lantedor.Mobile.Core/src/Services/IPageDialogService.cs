/*
 * Dialog contract for text input, alerts and action sheets. Action sheets take either plain string
 * buttons or ExtendedCommand lists, and one typed form gets its command parameter from a Func<T>.
 */
using Lantedor.Mobile.Core.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IPageDialogService
    {
       // similar functions can be found in this class https://msdn.microsoft.com/en-us/library/xamarin.formspageextensions_members(v=vs.105).aspx
        Task<string> ShowInputDialog(string title, string text, string ok, string cancel, int maxLength);

        /// <summary>
        /// The same input dialog, without the maxLength argument.
        /// </summary>
        Task<string> ShowInputDialog(string title, string text, string ok, string cancel);

        Task DisplayActionSheetAsync(string title, string cancelButton, ExtendedCommand destroyCommand, IList<ExtendedCommand> commands);

        Task DisplayActionSheetAsync<T>(
            string title, 
            string cancelButton, 
            string destroyButton, 
            IList<ExtendedCommand<T>> commands,
            Func<T> commandParameter);

        /// <summary>
        /// Alert with accept and cancel buttons that returns a bool.
        /// </summary>
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        
        /// <summary>
        /// Button labels are passed as params, so any number can follow the destroy button; the
        /// result may be null.
        /// </summary>
        Task<string?> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }
}
