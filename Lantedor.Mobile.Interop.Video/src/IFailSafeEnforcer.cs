/*
 * Disposable guard: records lost frames, reports average CPU use, and checks a stream request
 * against stream and converter counts.
 */
using System;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IFailSafeEnforcer : IDisposable
    {
        void ReportFrameLost();
        VideoException ValidateRequest(int numberOfVideoStreams, int currentNumberOfConverters, int numberOfNativeConverters);
        Double GetAverageCpuUsage();
    }
}
