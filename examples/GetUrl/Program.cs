using zenvavo.Http;
using zenvavo.Http.Loaders2;
using static zenvavo.Http.Proxies.TParsingProxies_API;

// Loads the URL given on the command line and prints the status code and the length of the text.
var text = TMyHttp.GetUrl(args[0], out var code);
Console.WriteLine($"status {code}, length {text.Length}");

// Loads it again through the pooled loader, reports the result good or bad, and prints the loader's figures.
using var loader = new Loader2Extended(TParsingProxiesMode.pmNoProxies);
var result = await loader.LoadPageAsync(args[0], null);
Console.WriteLine($"loader: status {result?.Responsecode ?? 0}, length {result?.Pagesource?.Length ?? 0}");
if (result?.Responsecode == 200)
    loader.ReportGoodRequest(result.InstanceIndex);
else if (result != null)
    loader.ReportBadRequest(result.InstanceIndex);
Console.WriteLine(loader.Stat());
