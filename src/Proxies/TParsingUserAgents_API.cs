namespace zenvavo.Http.Proxies;

/// <summary>
/// The user agents to load with: a short built-in list of desktop and mobile browsers.
/// </summary>
public class TParsingUserAgents_API : TProxiesList<string>
{
    public TParsingUserAgents_API()
    {
        Add(MyLibReplacementForHttp.DefaultUserAgent);
        Add("Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:133.0) Gecko/20100101 Firefox/133.0");
        Add("Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/605.1.15 (KHTML, like Gecko) Version/18.1 Safari/605.1.15");
        Add("Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/131.0.0.0 Safari/537.36");
        Add("Mozilla/5.0 (iPhone; CPU iPhone OS 18_1 like Mac OS X) AppleWebKit/605.1.15 (KHTML, like Gecko) Version/18.1 Mobile/15E148 Safari/604.1");
    }
}
