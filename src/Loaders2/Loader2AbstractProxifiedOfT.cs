using System.Runtime.CompilerServices;
using zenvavo.Http.Proxies;

namespace zenvavo.Http.Loaders2;

/// <summary>
/// A proxified loader with typed requests and instance data: each Loader2Instance holds a TData, which
/// InitInstanceDataAsync sets up before the instance's first load.
/// </summary>
public abstract class Loader2AbstractProxified<TRequest, TData> : Loader2AbstractProxified
    where TRequest : Loader2RequestParameters
    where TData : Loader2InstanceProxifiedData, new()
{
    private readonly ConditionalWeakTable<TData, object> initializedData = new();

    protected Loader2AbstractProxified(TParsingProxies_API.TParsingProxiesMode proxymode, string? source)
        : base(proxymode, source)
    {
    }

    protected abstract Task InitInstanceDataAsync(TRequest request, TData instancedata);

    protected abstract Task<Loader2PageResult?> InstancePerformLoadPageAsync(TRequest request, TData instancedata);

    protected abstract Task<Loader2FileResult?> InstancePerformLoadFileAsync(TRequest request, string filename, TData instancedata);

    protected abstract TRequest ConvertRequestParameters(string url, object? requestParameters);

    public override Task<Loader2Instance?> InitializeLoaderInstance() => InitializeLoaderInstance(new TData());

    public override async Task<Loader2PageResult?> InstancePerformLoadPageAsync(string url, object instancedata, object request)
    {
        var (typedRequest, data) = await PrepareAsync(url, instancedata, request);
        return await InstancePerformLoadPageAsync(typedRequest, data);
    }

    public override async Task<Loader2FileResult?> InstancePerformLoadFileAsync(string url, string filename, object instancedata, object request)
    {
        var (typedRequest, data) = await PrepareAsync(url, instancedata, request);
        return await InstancePerformLoadFileAsync(typedRequest, filename, data);
    }

    /// <summary>
    /// The instancedata is the Loader2Instance, whose Data is the TData.
    /// </summary>
    private async Task<(TRequest, TData)> PrepareAsync(string url, object instancedata, object request)
    {
        var typedRequest = ConvertRequestParameters(url, request);
        var data = (TData)((Loader2Instance)instancedata).Data;
        if (initializedData.TryAdd(data, typedRequest))
            await InitInstanceDataAsync(typedRequest, data);
        return (typedRequest, data);
    }
}
