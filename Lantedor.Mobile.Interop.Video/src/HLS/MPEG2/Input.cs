/*
 * Groups one stream's ESFormat with a first-in, first-out queue of DataBlock items and a TSStream
 * reference.
 */
using System.Collections.Generic;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Stream input model
    /// </summary>
    internal class Input
    {
        public ESFormat ESFormat;

        public Queue<DataBlock> Fifo = new Queue<DataBlock>();
        public TSStream TsStream;
    }
}
