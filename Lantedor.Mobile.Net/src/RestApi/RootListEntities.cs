/*
 * Serves the Root/Entities listing by reusing GenericListEntities with Root as the parent entity
 * type; filter, count, start and name come from the template's query.
 */
using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Net.RestApi
{
    [CommandAttribute(RestApiTemplate="Root/Entities?filter={criteria}&count={count}&start={start}&name={name}")]
    internal class RootListEntities : GenericListEntities
    {
        public RootListEntities()
            : base(typeof(RootListEntities))
        {
        }

        protected override SecurityCenterObjectType ParentEntityType
        {
            get { return SecurityCenterObjectType.Root; }
        }
    }
}
