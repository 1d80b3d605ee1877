using zenvavo.Http.Loaders2;
using zenvavo.Http.ExtendedClient;
using zenvavo.Http.Proxies;
using static zenvavo.Http.Proxies.TParsingProxies_API;
using static zenvavo.Http.Tests.TestServer;

namespace zenvavo.Http.Tests;

public class Loader2ExtendedTests
{
    [Fact]
    public async Task LoadPageAsync_ReusesAGoodInstance_AndDropsABadOne()
    {
        using var server = Echo();
        using var loader = new Loader2Extended(TParsingProxiesMode.pmNoProxies)
        {
            Setting_Cookies = new List<string> { "sid=42" },
            FixedUseragent = "Fixed/2.0"
        };

        var first = await loader.LoadPageAsync(server.Url + "utf8", null);
        Assert.Equal((Russian, 200), (first.Pagesource, first.Responsecode));
        Assert.Equal(("sid=42", "Fixed/2.0"), (server.Last.Headers["Cookie"], server.Last.UserAgent));

        loader.ReportBadRequest(first.InstanceIndex);
        var second = await loader.LoadPageAsync(server.Url, null);
        Assert.NotEqual(first.InstanceIndex, second.InstanceIndex);

        loader.ReportGoodRequest(second.InstanceIndex);
        Assert.Equal(second.InstanceIndex, (await loader.LoadPageAsync(server.Url, null)).InstanceIndex);
    }

    [Fact]
    public async Task LoadFileAsync_WritesTheFile_AndAFileAlreadyThereIsNotLoadedAgain()
    {
        using var server = Echo();
        using var loader = new Loader2Extended(TParsingProxiesMode.pmNoProxies);
        var filename = Path.Combine(Directory.CreateTempSubdirectory().FullName, "page.html");

        var loaded = await loader.LoadFileAsync(server.Url + "utf8", filename, null);
        Assert.Equal((200, true, filename), (loaded.Responsecode, loaded.Fileexists, loaded.Filename));
        Assert.Equal(Russian, File.ReadAllText(filename));

        var cached = await loader.LoadFileAsync(server.Url + "missing", filename, null);
        Assert.Equal((200, true), (cached.Responsecode, cached.Fileexists));
        Assert.Single(server.Seen);
        loader.ReportGoodRequest(cached.InstanceIndex);
        Assert.Contains("waitlist: 1, cached: 1", loader.Stat());
        File.Delete(filename);
    }

    [Fact]
    public async Task ARequestOfAnotherType_GivesNull_AndItsInstanceIsReportedBad()
    {
        using var server = Echo();
        using var loader = new Loader2Extended(TParsingProxiesMode.pmNoProxies);

        Assert.Null(await loader.LoadPageAsync(server.Url, "not a request"));
        Assert.Empty(server.Seen);

        loader.ReportGoodRequest((await loader.LoadPageAsync(server.Url, null)).InstanceIndex);
        Assert.Null(await loader.LoadFileAsync(server.Url, Path.Combine(Directory.CreateTempSubdirectory().FullName, "page.html"), "not a request"));
        Assert.Contains("waitlist: 0, cached: 0, requery: 1.00", loader.Stat());
    }

    [Fact]
    public async Task Stat_CountsGoodAndBadRequestsByProxyType_AndBlocksAFailingProxy()
    {
        using var server = Echo();
        using var proxy = TestHosts.Tinyproxy();
        var list = Path.Combine(proxy.Folder, "proxies.txt");
        File.WriteAllText(list, $"127.0.0.1:{proxy.Port}\n");
        using var loader = new Loader2Extended(TParsingProxiesMode.pmFile, list) { FixedUseragent = MyLibReplacementForHttp.DefaultUserAgent };

        loader.ReportGoodRequest((await loader.LoadPageAsync(server.Url, null)).InstanceIndex);
        for (var i = 0; i < 3; i++)
            loader.ReportBadRequest((await loader.LoadPageAsync(server.Url, null)).InstanceIndex);

        var stat = loader.Stat();
        Assert.Contains("FailedSeries: 3", stat);
        Assert.Contains("Proxies: 0 / 1", stat);
        Assert.Contains("http: 1 / 3 (25", stat);
        Assert.Equal(new TProxiesStat(4, 1), loader.Useragents.Stat);
        Assert.All(server.Seen, seen => Assert.Contains("tinyproxy", seen.Request.Headers["Via"]));
    }
}
