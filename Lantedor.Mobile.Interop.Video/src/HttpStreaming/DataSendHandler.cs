/*
 * Callback signature that reports a count of pending bytes as a long.
 */
namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    public delegate void DataSendHandler(long pendingBytes);
}
