/*
 * Holds a selected camera entity together with whether it is shown live, whether it is an
 * overview, and the last time information. All of these can be set after construction.
 */
namespace Lantedor.ScMobile.Core.Entities
{
    public class CameraSelectionProperties : IEntitySelectionProperties
    {
        #region Properties

        public IEntity Entity { get; set; }

        public bool IsLive { get; set; }

        public bool IsOverview { get; set; }

        public DateTimeInformation LastTimeInformation { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// IsOverview defaults to false when omitted.
        /// </summary>
        public CameraSelectionProperties(IEntity camera, bool isLive, DateTimeInformation timeInformation, bool isOverview = false)
        {
            Entity = camera;
            IsLive = isLive;
            LastTimeInformation = timeInformation;
            IsOverview = isOverview;
        }

        #endregion
    }
}
