using System.Text;
using zenvavo.Http.ExtendedClient;
using zenvavo.Http.Proxies;
using static zenvavo.Http.ExtendedClient.HttpClientExtended;
using static zenvavo.Http.Proxies.TParsingProxies_API;
using static zenvavo.Http.Tests.TestServer;

namespace zenvavo.Http.Tests;

public class HttpClientExtendedTests
{
    [Fact]
    public async Task LoadPageAsync_PostsTheFormWithAgentRefererXhrAndPresetCookie()
    {
        using var server = Echo();
        using var client = new HttpClientExtended { Setting_Useragent = "TestAgent/1.0" };
        client.CookiesAdd(new List<string> { "sid=42" });

        var response = await client.LoadPageAsync(server.Url, new HttpClientExtendedRequestParams
        {
            RequestMethod = HttpClientExtendedRequestMethod.Post,
            PostParams = TMyHttp.EncodedStringToPostParams("a=1&b=x%20y"),
            Referer = "http://127.0.0.1/from",
            RequestXMLHttpRequest = true
        });

        Assert.Equal(("a=1&b=x+y", 200), (response.Pagesource, response.Responsecode));
        var request = server.Last;
        Assert.Equal(("POST", "TestAgent/1.0", "http://127.0.0.1/from", "XMLHttpRequest", "sid=42"),
            (request.HttpMethod, request.UserAgent, request.Headers["Referer"], request.Headers["X-Requested-With"], request.Headers["Cookie"]));
    }

    [Theory]
    [InlineData(true, "sid=42; fresh=1")]
    [InlineData(false, "sid=42")]
    public async Task CookiesThatRepliesSet_AreSentAgainOnlyWithUpdateCookies(bool update, string sent)
    {
        using var server = Echo();
        using var client = new HttpClientExtended { Setting_UpdateCookies = update };
        client.CookiesAdd(new List<string> { "sid=42" });

        await client.LoadPageAsync(server.Url + "setcookie", null);
        await client.LoadPageAsync(server.Url, null);

        Assert.Equal(sent, server.Last.Headers["Cookie"]);
    }

    [Fact]
    public async Task TheRequestsEncoding_DecodesThePage()
    {
        using var server = Echo();
        using var client = new HttpClientExtended { Encoding = Encoding.UTF8 };

        var response = await client.LoadPageAsync(server.Url + "cp1251", new HttpClientExtendedRequestParams { Encoding = CodePagesEncodingProvider.Instance.GetEncoding(1251) });

        Assert.Equal(Russian, response.Pagesource);
    }

    [Fact]
    public async Task LoadFileAsync_WritesOn200_SaysSoOn404_AndGivesNullWithoutResponse()
    {
        using var server = Echo();
        using var client = new HttpClientExtended();
        var filename = Path.GetTempFileName();
        File.Delete(filename);

        var missing = await client.LoadFileAsync(server.Url + "missing", filename, null);
        Assert.Equal((404, false), (missing.Responsecode, missing.Fileexists));
        Assert.False(File.Exists(filename));

        var loaded = await client.LoadFileAsync(server.Url + "utf8", filename, null);
        Assert.Equal((200, true), (loaded.Responsecode, loaded.Fileexists));
        Assert.Equal(Russian, File.ReadAllText(filename));
        File.Delete(filename);

        using var refused = new HttpClientExtended();
        Assert.Null(await refused.LoadFileAsync($"http://127.0.0.1:{TestHosts.FreePort()}/", filename, null));
    }

    [Fact]
    public async Task Loads_GoThroughAnHttpAndASocks5Proxy()
    {
        using var server = Echo();
        using var tinyproxy = TestHosts.Tinyproxy();
        using var microsocks = TestHosts.Microsocks();

        using var viaHttp = new HttpClientExtended { Setting_Proxy = new TProxyValue($"127.0.0.1:{tinyproxy.Port}") };
        Assert.Equal(Russian, (await viaHttp.LoadPageAsync(server.Url + "utf8", null)).Pagesource);
        Assert.Contains("tinyproxy", server.Last.Headers["Via"]);

        using var viaSocks = new HttpClientExtended { Setting_Proxy = new TProxyValue($"socks5://127.0.0.1:{microsocks.Port}") };
        Assert.Equal(Russian, (await viaSocks.LoadPageAsync(server.Url + "utf8", null)).Pagesource);
        Assert.Equal("127.0.0.2", server.Last.RemoteEndPoint.Address.ToString());
    }

    [Fact]
    public void ProxyLists_AreReadFromAFileAndAUrl_AndAProxyIsBlockedAfterTheLimit()
    {
        using var server = new TestServer((_, _, response) => Send(response, "socks4://127.0.0.11:1080\n", "text/plain"));
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "127.0.0.12:3128\r\n\r\nhttps://127.0.0.13:8080\n");

        var fromUrl = new TParsingProxies_API(TParsingProxiesMode.pmUrl, server.Url);
        Assert.Equal(TProxyType.ptSocks4, fromUrl.GetRandom().GetPrefferableProxyType());
        var proxies = new TParsingProxies_API(TParsingProxiesMode.pmFile, file);
        File.Delete(file);
        Assert.Equal(new TProxiesStat(2, 0), proxies.Stat);
        Assert.Null(new TParsingProxies_API(TParsingProxiesMode.pmNoProxies, null).GetRandom());

        var https = Enumerable.Range(0, 50).Select(_ => proxies.GetRandom()).First(x => x.GetPrefferableProxyType() == TProxyType.ptHttpConnect);
        for (var i = 0; i < TProxiesList<TProxyValue>.BlockingLimit; i++)
            proxies.ReportFailure(https);
        Assert.Equal(new TProxiesStat(1, 1), proxies.Stat);
        Assert.All(Enumerable.Range(0, 20), _ => Assert.Equal("127.0.0.12:3128", proxies.GetRandom().Address));

        proxies.DisableBlocking = true;
        Assert.Equal(new TProxiesStat(2, 0), proxies.Stat);
        proxies.DisableBlocking = false;
        proxies.BadRequestEmpty(https);
        Assert.Equal(new TProxiesStat(2, 0), proxies.Stat);
    }
}
