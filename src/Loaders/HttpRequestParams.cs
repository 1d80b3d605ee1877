using System.Text;

namespace zenvavo.Http.Loaders;

/// <summary>
/// A loader's request: with PostParams it is a form POST, without them a GET.
/// </summary>
public class HttpRequestParams
{
    /// <summary>
    /// The form fields, as TMyHttp.EncodedStringToPostParams gives them.
    /// </summary>
    public IEnumerable<(string Item1, string Item2)> PostParams { get; set; }

    /// <summary>
    /// Decodes the page; where null, the loader's Encoding does.
    /// </summary>
    public Encoding Encoding { get; set; }

    public string Referer { get; set; }

    /// <summary>
    /// Sends X-Requested-With: XMLHttpRequest.
    /// </summary>
    public bool RequestXMLHttpRequest { get; set; }
}
