/*
 * Pools reusable loader instances for page and file downloads. Derived classes supply instance
 * creation and the actual transfer through the abstract methods, while this base handles reuse,
 * timeouts and the good/bad bookkeeping. The cache queue and the wait list each have their own
 * lock, and StatInstancesCache and StatWaitList are changed under those same locks so that they
 * follow the collection sizes. A bad report sends an instance back to the cache unless its bad
 * count outweighs a tenth of its good count. In that case the instance is disposed and its good
 * count is added to the loader totals.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using zenvavo.Common.Http;

namespace zenvavo.Http.Loaders2;

/// <summary>
/// Pool of loader instances: an instance is taken from InstancesCache (or newly made), used for one
/// request, parked in InstancesWaitList under its InstanceIndex, and leaves the wait list only when
/// the caller reports a good or bad result for that index; a load without a result reports itself bad.
/// </summary>
public abstract class Loader2Abstract : IHttpLoader2, IDisposable, IAsyncDisposable
{
    public string Name { get; protected set; }
    /// <summary>
    /// In seconds; LoadPageAsync multiplies it by 1000, so by default a page load gets 120000 ms
    /// before the delay wins.
    /// </summary>
    public int TimeOut { get; } = 120;

    /// <summary>
    /// Sum of the good counts of instances disposed after a bad report, added only for instances
    /// that had at least one good request.
    /// </summary>
    public int StatGoodRequests;
    /// <summary>
    /// Counts disposed instances that had at least one good request, and serves as the divisor of
    /// the requery ratio in Stat.
    /// </summary>
    public int StatInstancesDisposed;
    public int StatWaitList;
    public int StatInstancesCache;

    protected readonly object InstancesQueueLock = new object();
    protected readonly Queue<Loader2Instance> InstancesCache = new Queue<Loader2Instance>(); 

    protected readonly  object InstancesWaitListLock = new object();
    protected readonly Dictionary<int, Loader2Instance> InstancesWaitList = new Dictionary<int, Loader2Instance>();


    protected Loader2Abstract()
    {
        Name = "Loader2Abstract";
    }

    public virtual string Stat()
    {
        // requery is good requests per disposed instance: 30 good over 3 disposed gives 10.00, and
        // with none disposed the divisor falls back to 1 to avoid dividing by zero.
        return $"loader: {Name}, waitlist: {StatWaitList}, cached: {StatInstancesCache}, requery: {((float)StatGoodRequests/((StatInstancesDisposed>0)?StatInstancesDisposed:1)):F2}";
    }

    public virtual void ReportBadRequest(int taskIdentifier)
    {
        // An unknown or already settled index leaves instance null, so a second report for the
        // same index does nothing.
        Loader2Instance? instance = null;
        lock (InstancesWaitListLock)
        {
            if (InstancesWaitList.ContainsKey(taskIdentifier))
            {
                instance = InstancesWaitList[taskIdentifier];
                StatWaitList--;
                InstancesWaitList.Remove(taskIdentifier);
            }
        }

        if (instance != null)
        {
            InstanceReportBadRequest(instance);
            // With 25 good requests, a third bad one makes 30 > 25 and the instance is disposed,
            // while two bad (20) send it back to the cache; a fresh instance with no good requests
            // is disposed on its first bad report.
            if (instance.StatBadRequests*10 > instance.StatGoodRequests)
            {
                //destroy
                if (instance.StatGoodRequests > 0)
                {
                    Interlocked.Add(ref StatGoodRequests, instance.StatGoodRequests);
                    Interlocked.Increment(ref StatInstancesDisposed);
                }
                // Dispose blocks on DisposeLoaderInstanceAsync, which releases the instance Data.
                instance.Dispose();
            }
            else
            {
                lock (InstancesQueueLock)
                {
                    StatInstancesCache++;
                    InstancesCache.Enqueue(instance);
                }
            }
        }
    }

    public virtual void ReportGoodRequest(int taskIdentifier)
    {
        Loader2Instance? instance = null;
        lock (InstancesWaitListLock)
        {
            if (InstancesWaitList.ContainsKey(taskIdentifier))
            {
                instance = InstancesWaitList[taskIdentifier];
                // The good count is raised while the wait-list lock is held, before the instance
                // can be handed out again from the cache.
                InstanceReportGoodRequest(instance);                
                StatWaitList--;
                InstancesWaitList.Remove(taskIdentifier);
            }
        }

        if (instance != null)
        {
            lock (InstancesQueueLock)
            {
                StatInstancesCache++;
                InstancesCache.Enqueue(instance);
            }
        }
    }

    /// <summary>
    /// If a derived implementation throws, CashingGetLoaderInstanceAsync catches it and returns a
    /// null instance.
    /// </summary>
    public abstract Task<Loader2Instance?> InitializeLoaderInstance();

    protected virtual Task<Loader2Instance?> InitializeLoaderInstance(object data)
    {
        // Wraps data in a new instance, which takes the next process-wide InstanceIndex.
        return Task.FromResult<Loader2Instance?>(new Loader2Instance(this, data));
    }

    public virtual void InstanceReportGoodRequest(Loader2Instance instance)
    {
        instance.StatGoodRequests++;
    }

    public virtual void InstanceReportBadRequest(Loader2Instance instance)
    {
        instance.StatBadRequests++;
    }

    public void BlockProxy(int taskIdentifier)
    {
    }

    public void BlockUserAgent(int taskIdentifier)
    {
    }

    public abstract Task<Loader2PageResult?> InstancePerformLoadPageAsync(string url, object instancedata, object request);
    public abstract Task<Loader2FileResult?> InstancePerformLoadFileAsync(string url, string filename, object instancedata, object request);

    public virtual async Task<Loader2PageResult?> LoadPageAsync(string url, object request)
    {
        Loader2Instance? instance = await CashingGetLoaderInstanceAsync();
        Loader2PageResult? result = null;
        if (instance != null)
        {
            // Task.Run together with the catch turns any exception from the load into a null
            // result, which is reported as bad below.
            Task<Loader2PageResult?> loadtask = Task.Run(async () =>
            {
                try
                {
                    return await instance.LoadPageAsync(url, request);                    
                }
                catch
                {
                    return null;
                }
            } );
            // If the delay finishes first, result stays null and the load task is not awaited
            // again or cancelled.
            if ((await (Task.WhenAny(loadtask, Task.Delay(TimeOut*1000))))==loadtask)
            {
                result = await loadtask;
            }
            
            // The instance is parked whether or not the load finished or timed out; it stays out
            // of the pool until the caller reports on InstanceIndex. A null result carries no
            // index, so the failure is reported here.
            CashingInstanceToWaitList(instance);
            if (result == null)
                ReportBadRequest(instance.InstanceIndex);
        }
        return result;
    }






    public virtual async Task<Loader2FileResult?> LoadFileAsync(string url, string filename, object request)
    {
        Loader2Instance? instance = await CashingGetLoaderInstanceAsync();
        Loader2FileResult? result = null;

        if (instance != null)
        {
            try
            {
                // let's try to load it from cache first
                if (File.Exists(filename))
                {
                    // A file that already exists counts as a hit with code 200 and causes no
                    // transfer, so StatRequestsAmount is not raised for it.
                    result = new Loader2FileResult()
                    {
                        Fileexists = true,
                        Filename = filename,
                        Responsecode = 200,
                        InstanceIndex = instance.InstanceIndex
                    };
                }
                else
                {
                    instance.StatRequestsAmount++;
                    result = await instance.LoadFileAsync(url, filename, request);
                }
            }
            catch
            {

            }
            // As in LoadPageAsync: parked until the caller reports, or reported here without a result.
            CashingInstanceToWaitList(instance);
            if (result == null)
                ReportBadRequest(instance.InstanceIndex);
        }

        // Runs after the instance is settled, for cached hits as well: if the helper accepts the
        // file at filename, any returned result gets code 200, whatever the instance reported.
        if (result!=null && zenvavo.Http.Loaders.LoaderAbstract.LoaderHelper.CheckDownloadedFile(filename))
        {
            result.Responsecode = 200;
        }
        return result;
    }

    protected virtual async Task<Loader2Instance?> CashingGetLoaderInstanceAsync()
    {
        lock (InstancesQueueLock)
        {
            // Cached instances are reused in first-in, first-out order before any new one is made.
            if (InstancesCache.Any())
            {
                StatInstancesCache--;
                return InstancesCache.Dequeue();
            }
        }
        try
        {
            // Creation runs outside the lock because await is not allowed inside a lock; a failed
            // creation returns null, and the load methods then return null without reporting
            // anything.
            return await InitializeLoaderInstance();    
        }
        catch
        {
            return null;
        }                            
    }

    /// <summary>
    /// Releases only the instance Data, using asynchronous disposal when Data supports it; a null
    /// instance or null Data does nothing.
    /// </summary>
    public virtual async Task DisposeLoaderInstanceAsync(Loader2Instance loaderinstance)
    {
        if(loaderinstance?.Data != null)
        {
            if (loaderinstance.Data is IAsyncDisposable asyncDisposable)
            {
                await asyncDisposable.DisposeAsync();
            }
            else if (loaderinstance.Data is IDisposable d)
            {
                d.Dispose();
            }
        }
        
    }

    private void CashingInstanceToWaitList(Loader2Instance instance)
    {
        if (instance == null) return;
        lock (InstancesWaitListLock)
        {
            StatWaitList+=1;
            // The indexer replaces any entry with the same index, but StatWaitList still goes up
            // by one.
            InstancesWaitList[instance.InstanceIndex] = instance;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Makes the rest run as a continuation, so the caller gets the ValueTask back before the
        // blocking waits below.
        await Task.Yield();
        lock (InstancesQueueLock)
        {
            foreach (var instance in InstancesCache)
            {
                DisposeLoaderInstanceAsync(instance).Wait();
            }
        }
        lock (InstancesWaitListLock)
        {
            foreach (var instance in InstancesWaitList.Values)
            {
                DisposeLoaderInstanceAsync(instance).Wait();
            }
        }
    }

    public void Dispose()
    {
        // Same disposal as DisposeAsync but fully synchronous; both hold each lock while disposing
        // and leave the collections unchanged.
        lock (InstancesQueueLock)
        {
            foreach (var instance in InstancesCache)
            {
                DisposeLoaderInstanceAsync(instance).Wait();
            }
        }
        lock (InstancesWaitListLock)
        {
            foreach (var instance in InstancesWaitList.Values)
            {
                DisposeLoaderInstanceAsync(instance).Wait();
            }
        }
    }
}
