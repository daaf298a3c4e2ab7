/*
 * Holds the outcome of a save-layout dialog: whether a save was asked for, the chosen name, and
 * whether it succeeded.
 */
namespace Lantedor.ScMobile.Android.Core.Controls.SaveLayout
{
    public class SaveLayoutDialogResult
    {
        public string LayoutName { get; private set; }

        public bool SaveLayoutRequested { get; private set; }

        /// <summary>
        /// This is the only property with a public setter. SaveLayout.ExecuteSaveCommand reads it
        /// to decide between closing the dialog and retrying.
        /// </summary>
        public bool SaveLayoutSuccessful { get; set; }

        public SaveLayoutDialogResult(bool saveLayoutRequested, string layoutName)
        {
            SaveLayoutRequested = saveLayoutRequested;
            LayoutName = layoutName;
        }
    }
}
