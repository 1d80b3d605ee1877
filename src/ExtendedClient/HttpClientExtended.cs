using System.Net;
using System.Text;
using zenvavo.Http.Proxies;

namespace zenvavo.Http.ExtendedClient;

/// <summary>
/// One HttpClient with a proxy, a user agent and preset cookies, for the loaders. The client is built on
/// the first load from the settings at that moment, so they are set after construction.
/// </summary>
public class HttpClientExtended : IDisposable
{
    public enum HttpClientExtendedRequestMethod
    {
        Get,
        Post
    }

    public class HttpClientExtendedRequestParams
    {
        public HttpClientExtendedRequestMethod RequestMethod { get; set; }

        /// <summary>
        /// The form fields of a Post, as TMyHttp.EncodedStringToPostParams gives them.
        /// </summary>
        public IEnumerable<(string Item1, string Item2)> PostParams { get; set; }

        public Encoding Encoding { get; set; }

        public string Referer { get; set; }

        /// <summary>
        /// Sends X-Requested-With: XMLHttpRequest.
        /// </summary>
        public bool RequestXMLHttpRequest { get; set; }
    }

    public class HttpClientExtendedResponse
    {
        public string Pagesource { get; set; }

        public int Responsecode { get; set; }
    }

    public class HttpClientExtendedFileResponse
    {
        public int Responsecode { get; set; }

        public bool Fileexists { get; set; }
    }

    private HttpClient client;

    private readonly List<string> cookies = new();

    public TProxyValue Setting_Proxy { get; set; }

    public string Setting_Useragent { get; set; }

    /// <summary>
    /// Keeps the cookies that replies set and sends them on later requests.
    /// </summary>
    public bool Setting_UpdateCookies { get; set; }

    /// <summary>
    /// Decodes the pages where the request gives no Encoding; where neither does, the charset decides.
    /// </summary>
    public Encoding Encoding { get; set; }

    /// <summary>
    /// Cookies as "name=value", sent with every request.
    /// </summary>
    public void CookiesAdd(IEnumerable<string> values)
    {
        if (values != null)
            cookies.AddRange(values);
    }

    /// <summary>
    /// Null where no response came (refused, timed out).
    /// </summary>
    public async Task<HttpClientExtendedResponse> LoadPageAsync(string url, HttpClientExtendedRequestParams requestParams)
    {
        using var response = await SendAsync(url, requestParams);
        if (response == null)
            return null;
        var (pagesource, responsecode) = await TMyHttp.ReadHttpResponseAsync(response, requestParams?.Encoding ?? Encoding);
        return new HttpClientExtendedResponse { Pagesource = pagesource, Responsecode = responsecode };
    }

    /// <summary>
    /// Writes the body to filename on 200; null where no response came.
    /// </summary>
    public async Task<HttpClientExtendedFileResponse> LoadFileAsync(string url, string filename, HttpClientExtendedRequestParams requestParams)
    {
        using var response = await SendAsync(url, requestParams);
        if (response == null)
            return null;
        if (response.StatusCode == HttpStatusCode.OK)
            await response.Content.ReadAsFileAsync(filename, true);
        return new HttpClientExtendedFileResponse { Responsecode = (int)response.StatusCode, Fileexists = File.Exists(filename) };
    }

    private async Task<HttpResponseMessage> SendAsync(string url, HttpClientExtendedRequestParams requestParams)
    {
        client ??= TMyHttp.InitHttpClient(new HttpClientHandler { UseCookies = Setting_UpdateCookies },
            Setting_UpdateCookies ? cookies : null, url, Setting_Useragent, GetWebProxy());

        var post = requestParams?.RequestMethod == HttpClientExtendedRequestMethod.Post;
        using var request = new HttpRequestMessage(post ? HttpMethod.Post : HttpMethod.Get, url);
        if (post)
            request.Content = new FormUrlEncodedContent(requestParams.PostParams?.Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2)) ?? []);
        if (!string.IsNullOrEmpty(requestParams?.Referer))
            request.Headers.TryAddWithoutValidation("Referer", requestParams.Referer);
        if (requestParams?.RequestXMLHttpRequest == true)
            request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        // Without updates the handler keeps no cookies, and the preset ones go as a header.
        if (!Setting_UpdateCookies && cookies.Count > 0)
            request.Headers.Add("Cookie", string.Join("; ", cookies.Select(x => x.Trim())));

        try
        {
            return await client.SendAsync(request);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            return null;
        }
    }

    private WebProxy GetWebProxy()
    {
        if (Setting_Proxy == null)
            return null;
        var scheme = Setting_Proxy.GetPrefferableProxyType() switch
        {
            TProxyType.ptSocks4 => "socks4",
            TProxyType.ptSocks5 => "socks5",
            _ => "http"
        };
        return new WebProxy($"{scheme}://{Setting_Proxy.Address}");
    }

    public void Dispose()
    {
        client?.Dispose();
    }
}
