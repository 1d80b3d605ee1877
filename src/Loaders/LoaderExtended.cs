/*
 * Fetches pages and files through an HttpClientExtended that each loader instance builds from
 * settings held by the parent loader: the instance's Proxy, a user agent, cookies, cookie updating
 * and encoding. LoaderExtended stores the shared settings and hands out
 * LoaderExtendedClientInstance objects through CreateLoaderInstance. Each instance creates its
 * client lazily on the first LoadPageAsync or LoadFileAsync call and keeps it until Dispose.
 * Request parameters are passed through when already client-native, translated when they are
 * HttpRequestParams, and replaced by null otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using zenvavo.Http.ExtendedClient;

using static zenvavo.Http.Proxies.TParsingProxies_API;

namespace zenvavo.Http.Loaders;

public class LoaderExtended : LoaderProxifiedAbstract
{
    public LoaderExtended(TParsingProxiesMode proxymode, string source) : base(proxymode, source)
    {
    }

    /// <summary>
    /// Creating an instance needs no awaiting, so the result is wrapped with Task.FromResult to
    /// match the asynchronous override.
    /// </summary>
    protected override Task<LoaderAbstract.LoaderInstanceAbstract> CreateLoaderInstance() => Task.FromResult((LoaderAbstract.LoaderInstanceAbstract)new LoaderExtendedClientInstance(this));

    /// <summary>
    /// Added to every newly built client only when the list has at least one entry; a null or empty
    /// list adds none.
    /// </summary>
    public List<string> Cookies { get; set; }

    public bool UpdateCookies { get; set; }

    public Encoding Encoding { get; set; }

    public class LoaderExtendedClientInstance : LoaderProxifiedAbstractInstance
    {
        public HttpClientExtended Client { get; private set; }

        public LoaderExtended ParentExtendedLoader { get; }

        public LoaderExtendedClientInstance(LoaderExtended parentLoader) : base(parentLoader)
        {
            ParentExtendedLoader = parentLoader;
        }

        /// <summary>
        /// A non-empty FixedUseragent on the parent wins over the instance's own Useragent, so
        /// every instance of that loader sends the same agent string.
        /// </summary>
        public virtual Task<HttpClientExtended> InitExtendedClient()
        {
            HttpClientExtended client = new()
            {
                Setting_Proxy = Proxy,
                Setting_Useragent = string.IsNullOrEmpty(ParentExtendedLoader.FixedUseragent) ? Useragent : ParentExtendedLoader.FixedUseragent,
                Setting_UpdateCookies = ParentExtendedLoader.UpdateCookies,
                Encoding = ParentExtendedLoader.Encoding
            };

            if (ParentExtendedLoader?.Cookies?.Any() == true)
                client.CookiesAdd(ParentExtendedLoader.Cookies);

            return Task.FromResult(client);
        }

        public override async Task<(string pagesource, int responsecode)> LoadPageAsync(string url, object requestParameters)
        {
            // The client is built once and reused by later calls, so its cookies carry over
            // between requests made through this instance.
            if (Client == null)
            {
                Client = await InitExtendedClient().ConfigureAwait(false);
            }

            if (requestParameters is HttpClientExtended.HttpClientExtendedRequestParams clientParams)
            {
                HttpClientExtended.HttpClientExtendedResponse result = await Client.LoadPageAsync(url, clientParams).ConfigureAwait(false);

                // A null response is reported as a null page source with response code 0.
                return (result?.Pagesource, result?.Responsecode ?? 0);
            }
            else if (requestParameters is HttpRequestParams httpRequestParams)
            {
                // The request's own Encoding takes precedence, and the loader's Encoding is used
                // only when the request's is null.
                HttpClientExtended.HttpClientExtendedRequestParams requestParams = new()
                {
                    PostParams = httpRequestParams.PostParams,
                    Encoding = httpRequestParams.Encoding ?? ParentExtendedLoader.Encoding,
                    Referer = httpRequestParams.Referer,
                    RequestXMLHttpRequest = httpRequestParams.RequestXMLHttpRequest
                };

                // Any non-empty PostParams switches the request to POST; otherwise the method
                // keeps whatever default HttpClientExtendedRequestParams has.
                if (httpRequestParams?.PostParams?.Any() == true)
                    requestParams.RequestMethod = HttpClientExtended.HttpClientExtendedRequestMethod.Post;

                HttpClientExtended.HttpClientExtendedResponse result = await Client.LoadPageAsync(url, requestParams).ConfigureAwait(false);

                return (result?.Pagesource, result?.Responsecode ?? 0);
            }

            // Reached for null or any other parameter type, which is then sent with no parameters
            // at all.
            HttpClientExtended.HttpClientExtendedResponse response = await Client.LoadPageAsync(url, null).ConfigureAwait(false);

            return (response?.Pagesource, response?.Responsecode ?? 0);
        }

        /// <summary>
        /// Follows the same parameter dispatch as LoadPageAsync but returns the filename it was
        /// given alongside the response code.
        /// </summary>
        public override async Task<(int responsecode, string filename)> LoadFileAsync(string url, string filename, object taskIdentifier, object requestParameters)
        {
            if (Client == null)
            {
                Client = await InitExtendedClient().ConfigureAwait(false);
            }

            if (requestParameters is HttpClientExtended.HttpClientExtendedRequestParams clientParams)
            {
                HttpClientExtended.HttpClientExtendedFileResponse result = await Client.LoadFileAsync(url, filename, clientParams).ConfigureAwait(false);

                // When the client returns null, the code falls back to 0 while the filename is
                // still echoed back.
                return (result?.Responsecode ?? 0, filename);
            }
            else if (requestParameters is HttpRequestParams httpRequestParams)
            {
                HttpClientExtended.HttpClientExtendedRequestParams requestParams = new()
                {
                    PostParams = httpRequestParams.PostParams,
                    Encoding = httpRequestParams.Encoding ?? ParentExtendedLoader.Encoding,
                    Referer = httpRequestParams.Referer,
                    RequestXMLHttpRequest = httpRequestParams.RequestXMLHttpRequest
                };

                if (httpRequestParams?.PostParams?.Any() == true)
                    requestParams.RequestMethod = HttpClientExtended.HttpClientExtendedRequestMethod.Post;

                HttpClientExtended.HttpClientExtendedFileResponse result = await Client.LoadFileAsync(url, filename, requestParams).ConfigureAwait(false);

                return (result?.Responsecode ?? 0, filename);
            }

            HttpClientExtended.HttpClientExtendedFileResponse response = await Client.LoadFileAsync(url, filename, null).ConfigureAwait(false);

            return (response?.Responsecode ?? 0, filename);
        }

        public override void Dispose()
        {
            // An instance that never loaded anything has no client, so there is nothing to
            // release.
            if (Client != null)
                Client.Dispose();
        }
    }
}
