/*
 * Loads the tile patterns by resolving the registered ITilePatternsStorage, deserializing its XML
 * text as a patterns document and returning its pattern array; every call reads and parses again.
 */
using System.Collections.Generic;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.ScMobile.Core.TilePatterns
{
    public class TilePatternsProvider
    {
        #region Methods

        public static IEnumerable<TilePattern> GetPatterns()
        {
            return SerializationHelper.ParseXml<TileDocument>(DependencyResolver.Container.Resolve<ITilePatternsStorage>().GetTilePatternsXml()).TilePatterns;
        }
        #endregion
    }
}
