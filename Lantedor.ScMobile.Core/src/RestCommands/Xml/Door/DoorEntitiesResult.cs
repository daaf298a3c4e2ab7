using System.Collections.Generic;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.RestCommands.Xml.Door
{
    /// <summary>
    /// Class to hold result of get door entities
    /// </summary>
    public class DoorEntitiesResult
    {
        /// <summary>
        /// Total entities represents the total number of queried entities
        /// that mathes the source, query and sorting requested
        /// </summary>
        public int TotalEntities { get; set; }

        /// <summary>
        /// List of doors mapping the source, query and sorting requested
        /// </summary>
        public IList<DoorSide> DoorSides { get; set; }

        /// <summary>
        /// Stores the list reference as given; total may be larger than doorSides.Count when
        /// results are paged.
        /// </summary>
        public DoorEntitiesResult(int total, IList<DoorSide> doorSides)
        {
            TotalEntities = total;
            DoorSides = doorSides;
        }
    }
}
