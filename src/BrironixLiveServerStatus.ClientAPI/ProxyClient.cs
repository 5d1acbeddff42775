/*
 * Rewrites a URI to go through the relay in CLOUDFACTORY_PROXY, read on each call: the relay's
 * scheme, host and base path replace the URI's, and its path and query are kept.
 */
using System;

namespace Brironix.CloudFactory.Shared.ProxyClient
{
    // Sends every endpoint through the relay named by the CLOUDFACTORY_PROXY setting, as Mode says
    public static class ProxyClient
    {
        public static ProxyClientMode Mode { get; set; }

        public static Uri TranslateUri(Uri uri)
        {
            string relay = Environment.GetEnvironmentVariable("CLOUDFACTORY_PROXY");
            // Mode starts as Default, which relays only when the variable is set; Always_Proxy
            // with it unset reaches the throw.
            if (Mode == ProxyClientMode.No_Proxy || (Mode == ProxyClientMode.Default && string.IsNullOrEmpty(relay)))
            {
                return uri;
            }

            if (string.IsNullOrEmpty(relay))
            {
                throw new Exception("Proxy Error:CLOUDFACTORY_PROXY is not set");
            }

            return new Uri(relay.TrimEnd('/') + uri.PathAndQuery);
        }
    }
}
