/*
 * Parses an SDP message string into a list of media announcements.
 */
using System.Collections.Generic;
using Lantedor.Mobile.Core.SDP;

namespace Lantedor.Mobile.Core.Services.SDP
{
    public interface ISDPService
    {
        IList<SDPMediaAnnouncement> ParseMediaReception(string sdpMessage);
    }
}
