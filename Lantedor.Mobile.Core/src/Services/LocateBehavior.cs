namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Describes the search behavior of object when trying to find a new instance of an object.
    /// </summary>
    public enum LocateBehavior
    {
        FindAllNewInstancesOnly,
        /// <summary>
        /// Reuses an existing instance if one is found, otherwise creates one.
        /// </summary>
        FindExistingInstancesWhenPossible,
    }
}
