/*
 * Exposes IsPtz as a bool that is kept as text in the inherited ExtraInfo dictionary under the key
 * "IsPtz", so the flag is serialized along with the other favorite data.
 */
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    [DataContract]
    public class CameraFavorite : Favorite
    {
        private const string IsPtzExtraInfoKey = "IsPtz";
        public bool IsPtz
        {
            get
            {
                // The result stays false when the key is absent or when its text does not parse as
                // a bool.
                bool isPtz = false;

                if (ExtraInfo.ContainsKey(IsPtzExtraInfoKey))
                {
                    bool.TryParse(ExtraInfo[IsPtzExtraInfoKey], out isPtz);
                }

                return isPtz;
            }
            set
            {
                if (!ExtraInfo.ContainsKey(IsPtzExtraInfoKey))
                {
                    ExtraInfo.Add(IsPtzExtraInfoKey, value.ToString());
                }
                else
                {
                    ExtraInfo[IsPtzExtraInfoKey] = value.ToString();
                }
            }
        }
    }
}
