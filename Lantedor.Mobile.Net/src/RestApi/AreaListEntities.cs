namespace Lantedor.Mobile.Net.RestApi
{
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Configuration;

    /// <summary>
    /// Get an area's entities via the Rest API.
    /// </summary>
    [Command(RestApiTemplate = "Areas/{Guid}/Entities?filter={criteria}&count={count}&start={start}&name={name}")]
    internal class AreaListEntities : GenericListEntities
    {
        /// <summary>
        /// Gets the entity type associated with this component.
        /// </summary>
        protected override SecurityCenterObjectType ParentEntityType
        {
            get { return SecurityCenterObjectType.Area; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreaListEntities"/> class.
        /// </summary>
        public AreaListEntities()
            : base(typeof(AreaListEntities))
        {
        }
    }
}
