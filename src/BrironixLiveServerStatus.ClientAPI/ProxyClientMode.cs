/*
 * Default relays only when CLOUDFACTORY_PROXY is set, Always_Proxy requires it, and No_Proxy
 * ignores it.
 */
namespace Brironix.CloudFactory.Shared.ProxyClient
{
    public enum ProxyClientMode
    {
        Default,
        No_Proxy,
        Always_Proxy
    }
}
