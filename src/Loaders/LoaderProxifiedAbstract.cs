using zenvavo.Http.Proxies;
using static zenvavo.Http.Proxies.TParsingProxies_API;

namespace zenvavo.Http.Loaders;

/// <summary>
/// A loader whose instances each take a proxy and a user agent from the loader's lists.
/// </summary>
public abstract class LoaderProxifiedAbstract : LoaderAbstract
{
    public IProxies<TProxyValue> Proxies { get; }

    public IProxies<string> Useragents { get; }

    /// <summary>
    /// Sent instead of a listed user agent where set.
    /// </summary>
    public string FixedUseragent { get; set; }

    protected LoaderProxifiedAbstract(TParsingProxiesMode proxymode, string source)
    {
        Proxies = new TParsingProxies_API(proxymode, source);
        Useragents = new TParsingUserAgents_API();
    }

    public abstract class LoaderProxifiedAbstractInstance : LoaderInstanceAbstract
    {
        public TProxyValue Proxy { get; }

        public string Useragent { get; }

        protected LoaderProxifiedAbstractInstance(LoaderProxifiedAbstract parent)
        {
            Proxy = parent.Proxies.GetRandom();
            Useragent = parent.Useragents.GetRandom() ?? MyLibReplacementForHttp.DefaultUserAgent;
        }
    }
}
