namespace Lantedor.Mobile.AspNetHost
{
    /// <summary>
    /// Host that runs requests forwarded into ASP.NET.
    /// </summary>
    public interface IAspNetServerHost
    {

        /// <summary>
        /// Process the ASP.NET request and pumps response to client
        /// </summary>
        /// <param name="request">Defines the ASP.NET request</param>
        void Process(AspNetWebRequest request);

    }
}
