namespace zenvavo.Http.Loaders;

/// <summary>
/// A loader that runs its loads on one instance, made by CreateLoaderInstance on first need and then
/// reused.
/// </summary>
public abstract class LoaderAbstract : IDisposable
{
    private LoaderInstanceAbstract instance;

    protected abstract Task<LoaderInstanceAbstract> CreateLoaderInstance();

    private async Task<LoaderInstanceAbstract> GetLoaderInstance() => instance ??= await CreateLoaderInstance();

    public async Task<(string pagesource, int responsecode)> LoadPageAsync(string url, object requestParameters = null)
        => await (await GetLoaderInstance()).LoadPageAsync(url, requestParameters);

    public async Task<(int responsecode, string filename)> LoadFileAsync(string url, string filename, object taskIdentifier = null, object requestParameters = null)
        => await (await GetLoaderInstance()).LoadFileAsync(url, filename, taskIdentifier, requestParameters);

    public virtual void Dispose()
    {
        instance?.Dispose();
    }

    public abstract class LoaderInstanceAbstract : IDisposable
    {
        public abstract Task<(string pagesource, int responsecode)> LoadPageAsync(string url, object requestParameters);

        public abstract Task<(int responsecode, string filename)> LoadFileAsync(string url, string filename, object taskIdentifier, object requestParameters);

        public virtual void Dispose()
        {
        }
    }

    public static class LoaderHelper
    {
        /// <summary>
        /// True where the file is there and not empty.
        /// </summary>
        public static bool CheckDownloadedFile(string filename)
        {
            var file = new FileInfo(filename);
            return file.Exists && file.Length > 0;
        }
    }
}
