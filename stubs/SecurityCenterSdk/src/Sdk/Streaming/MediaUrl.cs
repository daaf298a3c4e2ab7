// Stand-in for the Security Center SDK (Lantedor.Sdk.Streaming.Mobile.MediaUrl): the address a camera's
// video is reached at: "omnp://" for a camera of a federated system (reached through a federation
// user), "media://" otherwise.
using System;
using Lantedor.Sdk.Entities;

namespace Lantedor.Sdk.Streaming.Mobile
{
    public static class MediaUrl
    {
        public static string BuildVideoUrl(Engine engine, Guid camera, bool playback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine");
            }
            var entity = engine.GetEntity(camera) as Camera;
            bool federated = entity != null && entity.FederationUserId != Guid.Empty;
            return string.Format("{0}://{1}/{2}", federated ? "omnp" : "media", camera.ToString("N"), playback ? "playback" : "live");
        }
    }
}
