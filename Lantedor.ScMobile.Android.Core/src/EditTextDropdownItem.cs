namespace Lantedor.ScMobile.Android.Core
{
    using System;

    /// <summary>
    /// One saved item offered by an <see cref="EditTextWithDropdown"/>: a server address and its
    /// optional friendly name.
    /// </summary>
    public class EditTextDropdownItem
    {
        public Guid ItemId { get; set; }

        public string ServerAddress { get; set; }

        public string FriendlyName { get; set; }

        /// <summary>
        /// What the list shows: the friendly name when there is one.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(FriendlyName) ? ServerAddress : FriendlyName;
        }
    }
}
