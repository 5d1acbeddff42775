/*
 * Sets the static ProxyClient.Mode to one of three modes; the setting lives in static state shared
 * by every caller in the process.
 */
using Brironix.CloudFactory.Shared.ProxyClient;

namespace Brironix.CloudFactory.ClientAPI
{
    public static class ProxySettings
    {
        public static void NeverUseProxy()
        {
            ProxyClient.Mode = ProxyClientMode.No_Proxy;
        }

        public static void UseDefault()
        {
            ProxyClient.Mode = ProxyClientMode.Default;
        }

        public static void AlwaysUseProxy()
        {
            ProxyClient.Mode = ProxyClientMode.Always_Proxy;
        }
    }
}
