using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Provides an abstraction layer for native UI dialogs.
    /// </summary>
    public interface INativePageDialogService
    {
        /// <summary>
        /// Displays an input dialog.
        /// </summary>
        /// <param name="title">
        /// The dialog title.
        /// </param>
        /// <param name="text">
        /// The default input text.
        /// </param>
        /// <param name="ok">
        /// The positive button label. Maps to 'continue', 'accept' etc.
        /// </param>
        /// <param name="cancel">
        /// The negative button label. Maps to 'cancel' etc.
        /// </param>
        /// <param name="maxLength">
        /// The maximum number of characters that can be entered.
        /// </param>
        /// <returns>
        /// The input message or null in case the user canceled the action.
        /// </returns>
        Task<string?> ShowInputDialog(string title, string text, string ok, string cancel, int maxLength = -1);
    }
}
