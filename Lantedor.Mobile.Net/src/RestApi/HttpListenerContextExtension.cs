using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Net.RestApi
{
    public static class HttpListenerContextExtension
    {
        /// <summary>
        /// Extracts the client identification from the listener context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The caller identifier</returns>
        public static string GetCallerId(this HttpListenerContext context)
        {
            string address = context.Request.RemoteEndPoint.Address.ToString();
            return TranslateCallerIdFromIpv4(address);
        }

        /// <summary>
        /// Translates the caller ip address into a unified address which is ipv6 style
        /// </summary>
        /// <param name="address">Client ip address</param>
        /// <returns>Translated ip address</returns>
        public static string TranslateCallerIdFromIpv4(string address)
        {
            // IPv4 loopback is mapped to IPv6 loopback so a local caller gets one id whichever
            // stack it connects on. Other addresses pass through unchanged.
            return address == "127.0.0.1" ? "::1" : address;
        }

        /// <summary>
        /// Sends Custom serializer to the context's response.
        /// </summary>
        public static bool SendApiAnswer(this HttpListenerContext context, ICustomSerializer serializer)
        {
            try
            {
                context.Response.ContentType = serializer.ContentType;
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                context.Response.Headers.Add("Cache-Control", "no-cache, must-revalidate");
                context.Response.Headers.Add("Pragma", "no-cache");
                // A fixed date in the past, together with no-cache, stops clients and proxies from
                // caching API replies.
                context.Response.Headers.Add("Expires", "Mon, 26 Jul 1997 05:00:00 GMT");
                string answer = serializer.ToString();
                byte[] buffer = Encoding.UTF8.GetBytes(answer);
                // Content length is the byte count of the UTF-8 encoding, not the string length,
                // since they differ for non-ASCII text.
                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);

                // Closing the output stream ends the HTTP response; no further writes to this
                // context are possible afterwards.
                context.Response.OutputStream.Close();
            }
            catch (HttpListenerException ex)
            {
                Trace.WriteLine("HttpListenerException ErrorCode: " + ex.ErrorCode);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends Custom serializer to the context's response.
        /// </summary>
        private static bool SendErrorApiAnswer(this HttpListenerContext context, int statusCode, ICustomSerializer serializer)
        {
            try
            {
                context.Response.ContentType = serializer.ContentType;
                context.Response.StatusCode = statusCode;
                context.Response.Headers.Add("Cache-Control", "no-cache, must-revalidate");
                context.Response.Headers.Add("Pragma", "no-cache");
                context.Response.Headers.Add("Expires", "Mon, 26 Jul 1997 05:00:00 GMT");
                string answer = serializer.ToString();
                byte[] buffer = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);

                context.Response.OutputStream.Close();
            }
            catch (HttpListenerException ex)
            {
                Trace.WriteLine("HttpListenerException ErrorCode: " + ex.ErrorCode);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends an error message to the context.
        /// </summary>
        /// <param name="context">The context used to send the message</param>
        /// <param name="ex">The exception which reports the error</param>
        public static bool SendApiError(this HttpListenerContext context, RestApiException ex)
        {
            string errorMessage = GetErrorMessage(ex.LanguageResourceInfo, context.Request.UserLanguages);
            ICustomSerializer serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256, false);
            serializer.BeginNode("error");
            serializer.AddAttribute("code", (int)ex.Code);
            serializer.AddElement("message", errorMessage);
            serializer.EndNode();
            // Codes strictly between 200 and 500 become the HTTP status; all other codes are sent
            // with 200 OK, with the error carried only in the body.
            if ((int)ex.Code > 200 && (int)ex.Code < 500)
            {
                return context.SendErrorApiAnswer((int)ex.Code, serializer);
            }
            return context.SendApiAnswer(serializer);
        }

        /// <summary>
        /// Retrieve culture info from http context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The culture of the client context. Returns InvariantCulture if unable to determine the client culture</returns>
        internal static CultureInfo GetCulture(this HttpListenerContext context)
        {
            string[] userLanguages = context.Request.UserLanguages;
            return GetCulture(userLanguages);
        }
        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <param name="languageResourceInfo">The language resource info.</param>
        /// <param name="userLanguages">Http context user languages.</param>
        /// <returns>The translated error message.</returns>
        public static string GetErrorMessage(LanguageResourceInfo languageResourceInfo, string[] userLanguages)
        {
            // A null resource gives an empty message element rather than failing.
            if (languageResourceInfo == null)
            {
                return string.Empty;
            }

            CultureInfo cultureInfo = GetCulture(userLanguages);

            return StringManager.GetString(cultureInfo, languageResourceInfo.LanguageResourceCode, languageResourceInfo.Parameters);
        }


        /// <summary>
        /// Retrieve culture info from http context.
        /// </summary>
        /// <param name="userLanguages">Http context user languages.</param>
        /// <returns>The culture of the client context. Returns InvariantCulture if unable to determine the client culture</returns>
        internal static CultureInfo GetCulture(string[] userLanguages)
        {
            if ((userLanguages == null) || (userLanguages.Length == 0))
            {
                return CultureInfo.InvariantCulture;
            }

            try
            {
                // Only the first listed language is tried, and any quality suffix is not stripped;
                // an unknown name falls back to the invariant culture.
                return CultureInfo.GetCultureInfo(userLanguages[0]);
            }
            catch (ArgumentException)
            {
                return CultureInfo.InvariantCulture;
            }
        }
    }
}
