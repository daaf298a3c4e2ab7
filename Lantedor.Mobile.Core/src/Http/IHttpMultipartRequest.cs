/*
 * Open multipart request: send parts with their content types, then end it.
 */
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Http
{
    public interface IHttpMultipartRequest : IDisposable
    {
        Task Send(byte[] payload, string contentType);

        Task EndRequest();
    }
}
