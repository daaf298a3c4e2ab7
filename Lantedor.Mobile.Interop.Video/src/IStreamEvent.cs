/*
 * Stream event contract: a type name plus XML, binary and log renderings.
 */
using System;

namespace Lantedor.Mobile.Interop.Video
{
    internal interface IStreamEvent
    {
        String ToXml();

        String EventTypeName { get; }

        Byte[] ToBinary();

        String ToLogString();
    }
}
