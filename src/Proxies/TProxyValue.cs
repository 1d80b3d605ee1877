namespace zenvavo.Http.Proxies;

public enum TProxyType
{
    ptHttp,
    ptHttpConnect,
    ptSocks4,
    ptSocks5
}

/// <summary>
/// One proxy, read from a list line: "host:port" or "http://host:port" (ptHttp), "https://host:port"
/// (ptHttpConnect), "socks4://host:port" or "socks5://host:port".
/// </summary>
public class TProxyValue
{
    private static readonly (string Prefix, TProxyType Type)[] Prefixes =
    {
        ("http://", TProxyType.ptHttp),
        ("https://", TProxyType.ptHttpConnect),
        ("socks4://", TProxyType.ptSocks4),
        ("socks5://", TProxyType.ptSocks5)
    };

    /// <summary>
    /// "host:port"
    /// </summary>
    public string Address { get; }

    public TProxyType ProxyType { get; }

    public TProxyValue(string line)
    {
        Address = line.Trim();
        foreach (var (prefix, type) in Prefixes)
        {
            if (Address.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                ProxyType = type;
                Address = Address.Substring(prefix.Length);
            }
        }
    }

    public TProxyType GetPrefferableProxyType() => ProxyType;
}
