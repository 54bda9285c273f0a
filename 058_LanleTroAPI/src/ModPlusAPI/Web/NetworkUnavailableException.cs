/*
 * An internal HttpRequestException subtype, so any handler catching HttpRequestException also
 * catches it.
 */
using System;
using System.Net.Http;

namespace ModPlusAPI.Web
{
    internal sealed class NetworkUnavailableException : HttpRequestException
    {
        public NetworkUnavailableException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure reachable through InnerException.
        /// </summary>
        public NetworkUnavailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
