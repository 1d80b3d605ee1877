namespace zenvavo.Http.Proxies;

/// <summary>
/// The proxies to load through: none (GetRandom gives null and loads go direct), or a list of one proxy a
/// line, read from a file or from a URL.
/// </summary>
public class TParsingProxies_API : TProxiesList<TProxyValue>
{
    public enum TParsingProxiesMode
    {
        pmNoProxies,
        pmFile,
        pmUrl
    }

    public TParsingProxies_API(TParsingProxiesMode mode, string? source)
    {
        var list = mode switch
        {
            TParsingProxiesMode.pmFile => File.ReadAllText(source),
            TParsingProxiesMode.pmUrl => TMyHttp.GetUrl(source),
            _ => ""
        };
        foreach (var line in list.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0))
            Add(new TProxyValue(line));
    }
}
