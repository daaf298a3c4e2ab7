/*
 * Holds the entity being dragged from the logical view, as a data contract.
 */
using System.Runtime.Serialization;
using Lantedor.ScMobile.Core.Entities;


namespace Lantedor.ScMobile.Android.Core
{
    [DataContract]
    public class LogicalViewDragMetadata
    {
        [DataMember]
        public IEntity Entity { get; set; }
    }
}
