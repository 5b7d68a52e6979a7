/*
 * Provides one HttpClientTransmitter through Context, created on first use. The private
 * constructor stops any other code from making more.
 */
using System;
using System.Net.Http;
using BusinessIntelligenceCollection.ProxyImpl;

namespace BusinessIntelligenceCollection.Transmission
{
    internal sealed class HttpClientTransmitter : IHttpClientTransmitter
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance on the first read and hands that
        /// same instance to every caller, including concurrent ones.
        /// </summary>
        public static HttpClientTransmitter Context
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        private HttpClientTransmitter()
        {
        }
        /// <summary>
        /// The property for retrieving the HttpClientTransmitter implementation object.
        /// </summary>        
        private static readonly Lazy<HttpClientTransmitter> LazyInstance = new Lazy<HttpClientTransmitter>(() =>
        {
            return new HttpClientTransmitter();
        });
    }
}
