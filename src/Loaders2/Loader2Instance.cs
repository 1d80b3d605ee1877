/*
 * Holds one loader's per-instance data with a process-wide index and request counters. Loads are
 * forwarded to the owning loader, and the index is stamped on every non-null result so that
 * callers can report back on it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using zenvavo.Common.Http;

namespace zenvavo.Http.Loaders2
{
    public class Loader2Instance : IDisposable
    {
        /// <summary>
        /// Shared by all loaders, so indices are unique across the process, and the first instance
        /// gets 1.
        /// </summary>
        private static int InstancesCount = 0;

        public int InstanceIndex;

        public int StatRequestsAmount;
        public int StatGoodRequests;
        public int StatBadRequests;

        public Loader2Abstract Loader { get; }
        public object Data { get; }


        public Loader2Instance(Loader2Abstract loader, object data)
        {
            InstanceIndex = Interlocked.Increment(ref InstancesCount);
            this.Loader = loader;
            this.Data = data;
        }

        public async Task<Loader2PageResult?> LoadPageAsync(string url, object request)
        {
            // Passes the instance itself, not Data, as the instancedata argument.
            Loader2PageResult? result = await Loader.InstancePerformLoadPageAsync(url, this, request);
            if (result != null)
            {
                result.InstanceIndex = InstanceIndex;
            }
            return result;
        }
        public async Task<Loader2FileResult?> LoadFileAsync(string url, string filename, object request)
        {
            Loader2FileResult? result = await Loader.InstancePerformLoadFileAsync(url, filename, this, request);            
            if (result != null)
            {
                result.InstanceIndex = InstanceIndex;
            }

            return result;
        }
        public void Dispose()
        {
            // Blocks until the loader has released Data.
            Loader.DisposeLoaderInstanceAsync(this).Wait();
        }
    }
}
