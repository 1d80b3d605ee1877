using System.Text;
using zenvavo.Http.Loaders;
using static zenvavo.Http.Proxies.TParsingProxies_API;
using static zenvavo.Http.Tests.TestServer;

namespace zenvavo.Http.Tests;

public class LoaderExtendedTests
{
    [Fact]
    public async Task LoadPageAsync_SendsTheLoadersCookies_AndDecodesWithItsEncoding()
    {
        using var server = Echo();
        using var loader = new LoaderExtended(TParsingProxiesMode.pmNoProxies, null)
        {
            Cookies = new List<string> { "sid=42" },
            Encoding = CodePagesEncodingProvider.Instance.GetEncoding(1251)
        };

        Assert.Equal((Russian, 200), await loader.LoadPageAsync(server.Url + "cp1251"));
        Assert.Equal("sid=42", server.Last.Headers["Cookie"]);
    }

    [Fact]
    public async Task HttpRequestParams_WithFieldsPost_WithoutFieldsGet_AndFixedUseragentGoesOut()
    {
        using var server = Echo();
        using var loader = new LoaderExtended(TParsingProxiesMode.pmNoProxies, null) { FixedUseragent = "Fixed/1.0" };

        var posted = await loader.LoadPageAsync(server.Url, new HttpRequestParams { PostParams = TMyHttp.EncodedStringToPostParams("a=1"), Referer = "http://127.0.0.1/r" });
        Assert.Equal(("a=1", 200), posted);
        Assert.Equal(("POST", "Fixed/1.0", "http://127.0.0.1/r"), (server.Last.HttpMethod, server.Last.UserAgent, server.Last.Headers["Referer"]));

        await loader.LoadPageAsync(server.Url, new HttpRequestParams { RequestXMLHttpRequest = true });
        Assert.Equal(("GET", "XMLHttpRequest"), (server.Last.HttpMethod, server.Last.Headers["X-Requested-With"]));
    }

    [Fact]
    public async Task LoadFileAsync_WritesTheFile()
    {
        using var server = Echo();
        using var loader = new LoaderExtended(TParsingProxiesMode.pmNoProxies, null);
        var filename = Path.GetTempFileName();

        Assert.Equal((200, filename), await loader.LoadFileAsync(server.Url + "utf8", filename));
        Assert.Equal(Russian, File.ReadAllText(filename));
        File.Delete(filename);
    }
}
