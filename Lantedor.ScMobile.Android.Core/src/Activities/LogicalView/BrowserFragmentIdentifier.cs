namespace Lantedor.ScMobile.Android.Core.Activities.LogicalView
{
    /// <summary>
    /// Types of the browser fragments that can be switched between.
    /// </summary>
    public enum BrowserFragmentIdentifier
    {
        /// <summary>
        /// The LogicalView browser that displays the list of cameras, doors, zones, and alarms.
        /// </summary>
        Entities,

        /// <summary>
        /// The SavedLayouts Browser.
        /// </summary>
        SavedLayouts
    }
}
