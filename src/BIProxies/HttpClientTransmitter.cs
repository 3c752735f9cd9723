/*
 * Exposes a single lazily created HttpClientTransmitter through Context. The private constructor
 * prevents other instances, and Lazy's default mode creates it once even under concurrent first
 * access.
 */
using BusinessIntelligenceCollection.ProxyImpl;
using System;

namespace BusinessIntelligenceCollection.Transmission
{
    sealed class HttpClientTransmitter : IHttpClientTransmitter
    {
        private HttpClientTransmitter() { }

        private static readonly Lazy<HttpClientTransmitter> LazyInstance = new Lazy<HttpClientTransmitter>(() =>
        {
            return new HttpClientTransmitter();
        });

        public static HttpClientTransmitter Context => LazyInstance.Value;
    }
}
