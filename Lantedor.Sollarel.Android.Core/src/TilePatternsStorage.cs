/*
 * Provides tile pattern XML by reading one named asset from an AssetManager as text. The asset
 * name is fixed at construction, and nothing is cached, so every call reopens and rereads the
 * asset.
 */
using System.IO;
using Android.Content.Res;
using Lantedor.ScMobile.Core.TilePatterns;

namespace Lantedor.Sollarel.Android.Core
{
    public class TilePatternsStorage : ITilePatternsStorage
    {
        private readonly AssetManager m_assetManager;
        private readonly string m_xmlTilePatternAssetName;

        public TilePatternsStorage(AssetManager assetManager, string xmlTilePatternAssetName)
        {
            m_assetManager = assetManager;
            m_xmlTilePatternAssetName = xmlTilePatternAssetName;
        }

        public string GetTilePatternsXml()
        {
            using (var stream = new StreamReader(m_assetManager.Open(m_xmlTilePatternAssetName)))
            {
                return stream.ReadToEnd();
            }
        }
    }
}
