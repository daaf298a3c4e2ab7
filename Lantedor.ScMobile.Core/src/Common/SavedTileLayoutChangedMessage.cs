using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Message indicate saved layouts changes
    /// </summary>
    public class SavedTileLayoutChangedMessage: InternalMessage
    {
        /// <summary>
        /// Gets the list of added saved tile layouts
        /// </summary>
        public List<SavedTileLayoutModel> AddedSavedLayouts { get; private set; }
        /// <summary>
        /// Gets the list of modified saved tile layouts
        /// </summary>
        public List<SavedTileLayoutModel> ModifiedSavedLayouts { get; private set; }
        /// <summary>
        /// Gets the list of removed saved tile layouts
        /// </summary>
        public List<Guid> RemovedSavedLayouts { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        /// <param name="addedSavedTileLayouts">List of added saved tile layouts</param>
        /// <param name="removedSavedTileLayouts">List of removed saved tile layouts</param>
        /// <param name="modifiedSavedTileLayouts">List of modified saved tile layouts </param>
        public SavedTileLayoutChangedMessage(object sender, List<SavedTileLayoutModel> addedSavedTileLayouts, List<Guid> removedSavedTileLayouts, List<SavedTileLayoutModel> modifiedSavedTileLayouts) : base(sender)
        {
            // Null lists become empty ones so subscribers can enumerate all three without null
            // checks. The provider fills exactly one of them, with a single layout or, for a
            // removal, a single id.
            AddedSavedLayouts = addedSavedTileLayouts ?? new List<SavedTileLayoutModel>();
            RemovedSavedLayouts = removedSavedTileLayouts ?? new List<Guid>();
            ModifiedSavedLayouts = modifiedSavedTileLayouts ?? new List<SavedTileLayoutModel>();

        }
    }
}
