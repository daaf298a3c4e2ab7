namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;

    /// <summary>
    /// Abstract generic list entities.
    /// </summary>
    internal abstract class GenericListEntities : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        /// <summary>
        /// Element filters.
        /// </summary>
        public static HashSet<SecurityCenterObjectType> SupportedTypes = new HashSet<SecurityCenterObjectType> {
            SecurityCenterObjectType.DoorGroup,
            SecurityCenterObjectType.Area,
            SecurityCenterObjectType.Camera,
            SecurityCenterObjectType.Door
        };

        /// <summary>
        /// Gets or sets the port for getting the children entities of a given entity for given users.
        /// </summary>
        protected MessagePort<GetChildrenEntitiesAction> m_listEntitiesByUserPort;

        /// <summary>
        /// Gets or sets the port for searching entities by type of the given user.
        /// </summary>
        protected MessagePort<SearchEntitiesAction> m_searchEntitiesPort;

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        protected ILogger m_logger;

        /// <summary>
        /// Gets or sets the message queue of this workflow.
        /// </summary>
        protected MessageQueue m_queue;

        /// <summary>
        /// Gets the entity type associated with this component.
        /// </summary>
        protected abstract SecurityCenterObjectType ParentEntityType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericListEntities"/> class.
        /// </summary>
        /// <param name="parentType">Entity type.</param>
        protected GenericListEntities(Type parentType)
        {
            m_logger = GlobalLogManager.GetClassLogger(parentType);
        }

        /// <summary>
        /// Disposes resources used by the component.
        /// </summary>
        /// <remarks>This method is called by the framework.</remarks>
        public void Dispose()
        {
            if (m_logger != null)
            {
                m_logger.Dispose();
                m_logger = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Invoked when the list of entities has been loaded.
        /// </summary>
        /// <param name="context">The HTTP listener context.</param>
        /// <param name="securityCenterObjects">entity list.</param>
        /// <param name="uriStart">Uri start index.</param>
        /// <param name="uriCount">Uri number items.</param>
        protected static void OnListEntitiesByUserSuccess(HttpListenerContext context, IEnumerable<ISecurityCenterObject> securityCenterObjects, int uriStart, int uriCount)
        {
            // One extra slot is counted for the enclosing "entities" node, at 50 bytes each. For
            // example, 9 objects reserve (9+1)*50 = 500 bytes.
            int estimatedSize = (securityCenterObjects.Count() + 1) * 50;  //plus one to take into account the "entities" node itself and multiply by 50 bytes each
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, estimatedSize, true);

            Serialize(securityCenterObjects, serializer, uriStart, uriCount);

            context.SendApiAnswer(serializer);
        }

        /// <summary>
        /// Invoked when the given URI has been requested. 
        /// </summary>
        /// <param name="context">The HTTP listener context.</param>
        /// <param name="result">The URI template match information.</param>
        /// <param name="session">The client's session.</param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            var user = session.User;

            var guid = Guid.Empty;
            // With no Guid bound, the lookup runs with Guid.Empty. A value that is not a Guid
            // is answered with 400.
            var guidAsString = result.BoundVariables["Guid"];
            if (guidAsString != null)
            {
                if (!Guid.TryParse(guidAsString, out guid))
                {
                    m_logger.TraceError("Invalid guid ({0}) passed to list entities action", guidAsString);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }
            }

            int uriCount = 0;
            var uriCountAsString = result.BoundVariables["count"];
            if (!string.IsNullOrEmpty(uriCountAsString))
            {
                if (int.TryParse(uriCountAsString, out int count))
                {
                    uriCount = count;
                }
            }

            int uriStart = 0;
            var uriStartAsString = result.BoundVariables["start"];
            if (!string.IsNullOrEmpty(uriStartAsString))
            {
                if (int.TryParse(uriStartAsString, out int start))
                {
                    uriStart = start;
                }
            }

            var criteria = ExtractEntityTypeFiltersFromUriTemplateMatch(result);
            // A non-empty name switches the request from listing children to searching by name
            // under the same parent.
            var name = result.BoundVariables["name"];

            // Each type gets an empty byte array and default filters. A HashSet is used because
            // duplicate type filters are already folded away by the type set.
            var typeDefinitions = new HashSet<EntityTypeDefinition>(criteria.Select(filter => new EntityTypeDefinition(filter, new byte[0] )));

            // This is a bit ugly to have to do this here, but due to limitation of GetChildrenEntitiesAction/SearchEntitiesAction 
            // and the ChildrenEntitiesTools classes ... we need to add Template to the filter list. 
            var templateTypeDefinition = typeDefinitions.FirstOrDefault(entityTypeDefinition => entityTypeDefinition.EntityType == SecurityCenterObjectType.Camera);
            // Only the camera definition, if one was requested, gets the Template flag; other
            // types are left unchanged.
            if (templateTypeDefinition != null)
            {
                templateTypeDefinition.Filters |= (EntityFilters)CameraFilters.Template;
            }

            if (string.IsNullOrEmpty(name))
            {
                var listRequest = new GetChildrenEntitiesAction(user.Id, guid, ParentEntityType, typeDefinitions);

                // Here the request is posted before its continuations are registered. This relies
                // on ActivateChoice still seeing a reply that arrived first; the results are read
                // from the request object rather than from the callback argument.
                m_listEntitiesByUserPort.Post(listRequest);

                listRequest.ActivateChoice(
                m_queue,
                success => OnListEntitiesByUserSuccess(context, listRequest.Result, uriStart, uriCount),
                error => OnListEntitiesByUserFailed(context, session, listRequest.Error),
                timeout => context.SendHttpError(HttpStatusCode.ServiceUnavailable));
            }
            else
            {
                var searchRequest = new SearchEntitiesAction(user.Id, name, typeDefinitions, guid);

                m_searchEntitiesPort.Post(searchRequest);

                searchRequest.ActivateChoice(m_queue,
                    success => OnListEntitiesByUserSuccess(context, searchRequest.Result, uriStart, uriCount),
                    error => OnListEntitiesByUserFailed(context, session, searchRequest.Error),
                    timeout => context.SendHttpError(HttpStatusCode.ServiceUnavailable));
            }
        }

        /// <summary>
        /// Invoked when the client could not list the entities.
        /// </summary>
        /// <param name="context">The HTTP listener context.</param>
        /// <param name="session">The failed request's responsible user's session.</param>
        /// <param name="ex">The caught exception error.</param>
        protected void OnListEntitiesByUserFailed(HttpListenerContext context, Session session, SecurityCenterException ex)
        {
            m_logger.TraceError(ex, "Error listing entities for SessionId {0}", session.Id);
            context.SendApiError(RestApiException.From(ex));
        }

        /// <summary>
        /// SubWorkflow.Activate implementation.
        /// </summary>
        /// <param name="ports">Port manager.</param>
        public void Activate(IPortManager ports)
        {
            // The queue is taken in Activate, not Initialize, so both ports and the queue are
            // ready at the same point. Initialize is deliberately left empty.
            m_queue = ports.Queue;
            m_listEntitiesByUserPort = ports.Get<GetChildrenEntitiesAction>();
            m_searchEntitiesPort = ports.Get<SearchEntitiesAction>();
        }

        /// <summary>
        /// SubWorkflow.Initialize implementation.
        /// </summary>
        /// <param name="config">RestApi Configuration.</param>
        /// <param name="ports">Port manager.</param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
        }

        /// <summary>
        /// Write the entities into an XML writer for output.
        /// </summary>
        /// <param name="securityCenterObjects">Security center objects list.</param>
        /// <param name="serializer">Serializer.</param>
        /// <param name="uriStart">Uri start index.</param>
        /// <param name="uriCount">Uri total items.</param>
        protected static void Serialize(IEnumerable<ISecurityCenterObject> securityCenterObjects,
                                        ICustomSerializer serializer,
                                        int uriStart,
                                        int uriCount)
        {
            // Count runs before Skip and Take, so "total" reports the full unpaged size. This
            // enumerates the sequence one more time.
            var total = securityCenterObjects.Count();

            // A start or count of zero or less disables that bound, so start=0 with count=0
            // returns everything.
            if (uriStart > 0)
            {
                securityCenterObjects = securityCenterObjects.Skip(uriStart);
            }

            if (uriCount > 0)
            {
                securityCenterObjects = securityCenterObjects.Take(uriCount);
            }

            serializer.BeginNode("entities");
            serializer.AddAttribute("total", total);

            securityCenterObjects.Serialize(serializer);

            serializer.EndNode();

        }

        /// <summary>
        /// Extracts the entity types from a UriTemplateMatch.
        /// </summary>
        /// <param name="uriTemplateMatch">UriTemplateMatch instance.</param>
        /// <returns>The collection of entity type.</returns>
        internal static HashSet<SecurityCenterObjectType> ExtractEntityTypeFiltersFromUriTemplateMatch(UriTemplateMatch uriTemplateMatch)
        {
            // Reads the raw query "filter" value rather than the template's {criteria} variable,
            // so both names refer to the same query parameter.
            string criterion = uriTemplateMatch.QueryParameters["filter"];
            if (string.IsNullOrEmpty(criterion))
            {
                return SupportedTypes;
            }

            //  "Types:area,door,unit;Qualifier:value": semi-column-separated, first part is always types. 
            var filters = criterion.Split(";".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            if (filters.Length == 0)
            {
                // Return all objects
                return SupportedTypes;
            }

            foreach (var filter in filters)
            {
                if (filter.StartsWith("Types:", StringComparison.OrdinalIgnoreCase))
                {
                    var typesString = filter.Substring("Types:".Length);
                    var typesNames = typesString.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);

                    var filterTypes = new HashSet<SecurityCenterObjectType>();
                    // A "Types:" part with no names is skipped, and the remaining parts are still
                    // checked.
                    if (typesNames.Any())
                    {
                        foreach (var typeName in typesNames)
                        {
                            // Names are trimmed and compared case-insensitively; unknown names are
                            // dropped. If only unknown names are given, the result is an empty set
                            // rather than the defaults.
                            if (typeName.Trim().Equals("area", StringComparison.OrdinalIgnoreCase))
                            {
                                filterTypes.Add(SecurityCenterObjectType.Area);
                            }
                            else if (typeName.Trim().Equals("camera", StringComparison.OrdinalIgnoreCase))
                            {
                                filterTypes.Add(SecurityCenterObjectType.Camera);
                            }
                            else if (typeName.Trim().Equals("door", StringComparison.OrdinalIgnoreCase))
                            {
                                filterTypes.Add(SecurityCenterObjectType.Door);
                            }
                        }

                        // The first non-empty "Types:" part wins; any later "Types:" parts are
                        // ignored.
                        return filterTypes;
                    }
                }
            }

            // Return all objects
            return SupportedTypes;
        }
    }
}
