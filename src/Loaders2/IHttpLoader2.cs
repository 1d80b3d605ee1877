using zenvavo.Http.Loaders2;

namespace zenvavo.Common.Http;

/// <summary>
/// What a caller uses of a pooled loader: each result carries the InstanceIndex to report back on.
/// </summary>
public interface IHttpLoader2
{
    Task<Loader2PageResult?> LoadPageAsync(string url, object request);

    Task<Loader2FileResult?> LoadFileAsync(string url, string filename, object request);

    void ReportGoodRequest(int taskIdentifier);

    void ReportBadRequest(int taskIdentifier);

    string Stat();
}
