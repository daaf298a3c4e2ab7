/*
 * Loads the tile pattern XML from the app assets and picks the file by device size. Phones and
 * unknown sizes get tilepatterns.xml. Tablets get the 20-tile file when the connected server
 * reports an API level of 5 or more, and the 6-tile file otherwise.
 */
using System.IO;
using Android.Content.Res;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.TilePatterns;

namespace Lantedor.ScMobile.Android.Core.Common
{
    /// <summary>
    /// This is the android implementation of the ITilePatterns.
    /// </summary>
    public class TilePatternsStorage : ITilePatternsStorage
    {
        private readonly AssetManager m_assetManager;
        private DeviceSizeType m_device;

        public TilePatternsStorage(AssetManager assetManager, DeviceSizeType device)
        {
            m_assetManager = assetManager;
            m_device = device;
        }

        public string GetTilePatternsXml()
        {
            string tilePatternsFileName = "tilepatterns.xml";
            switch (m_device)
            {
                case DeviceSizeType.Phone:
                    tilePatternsFileName = "tilepatterns.xml";
                    break;

                case DeviceSizeType.Tablet:

                    // A missing link, or a provider that is not an AuthenticationProvider, gives
                    // null, which counts as level 0. For example, level 4 or null selects the
                    // 6-tile file, and level 5 selects the 20-tile one.
                    var serverVersion =
                        (DependencyResolver.Container.Resolve<Lantedor.ScMobile.Core.Authentication.IAuthenticationProvider>() as Lantedor.ScMobile.Core.Authentication.AuthenticationProvider)?.ConnectionInfo?.ServerInformation?.ApiLevel;
                    if ((serverVersion ?? 0) >= 5)
                    {
                        tilePatternsFileName = "DynamicTilePatternsTablet_20Tiles.xml";
                    }
                    else
                    {
                        tilePatternsFileName = "DynamicTilePatternsTablet_6Tiles.xml";
                    }

                    break;
                default:
                    tilePatternsFileName = "tilepatterns.xml";
                    break;
            }

            // The using block closes the reader and the asset stream it wraps.
            using (var sr = new StreamReader(m_assetManager.Open(tilePatternsFileName)))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
