/*
 * Data-contract shape of one saved tile layout: a title, a layout id and the states of its tiles.
 */
using Lantedor.Mobile.Core.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core {
    [DataContract]
    public class SavedTileLayoutModel {

        [DataMember(Name="Title")]
        public string Title { get; set; }

        [DataMember(Name = "LayoutId")]
        public Guid LayoutId { get; set; }

        [DataMember(Name = "TileStates")]
        public IEnumerable<TileStateModel> TileStates { get; set; }

        /// <summary>
        /// Counts the tiles that hold a selection. Null states and states with no selection are
        /// skipped, and a null sequence gives 0; e.g. three states, one null and one without a
        /// selection, give 1.
        /// </summary>
        public int ActiveTileCount {
            get {
                var states = TileStates;

                if (states == null) {
                    return 0;
                }

                return states.Count(state => state != null && state.EntitySelectionProperties != null);
            }

        }
    }
}
