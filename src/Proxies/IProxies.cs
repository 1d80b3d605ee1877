namespace zenvavo.Http.Proxies;

/// <summary>
/// A list of items (proxies, user agents) to pick from at random. Each failure counted against an item
/// lengthens its run of failures; a run of BlockingLimit blocks the item unless DisableBlocking.
/// </summary>
public interface IProxies<T> where T : class
{
    /// <summary>
    /// A random item that is not blocked; null where there is none.
    /// </summary>
    T GetRandom();

    void ReportSuccess(T item);

    void ReportFailure(T item);

    /// <summary>
    /// Clears the item's run of failures.
    /// </summary>
    void BadRequestEmpty(T item);

    bool DisableBlocking { get; set; }

    TProxiesStat Stat { get; }
}

public record TProxiesStat(int ActiveItems, int BlockedItems);

/// <summary>
/// The list behind TParsingProxies_API and TParsingUserAgents_API.
/// </summary>
public abstract class TProxiesList<T> : IProxies<T> where T : class
{
    public const int BlockingLimit = 3;

    private readonly Dictionary<T, int> failures = new();

    public bool DisableBlocking { get; set; }

    protected void Add(T item) => failures[item] = 0;

    private bool IsBlocked(T item) => !DisableBlocking && failures[item] >= BlockingLimit;

    public T GetRandom()
    {
        lock (failures)
        {
            var active = failures.Keys.Where(x => !IsBlocked(x)).ToList();
            return active.Count == 0 ? null : active[Random.Shared.Next(active.Count)];
        }
    }

    /// <summary>
    /// A success ends the item's run of failures.
    /// </summary>
    public void ReportSuccess(T item) => BadRequestEmpty(item);

    public void ReportFailure(T item)
    {
        lock (failures)
        {
            if (failures.ContainsKey(item))
                failures[item]++;
        }
    }

    public void BadRequestEmpty(T item)
    {
        lock (failures)
        {
            if (failures.ContainsKey(item))
                failures[item] = 0;
        }
    }

    public TProxiesStat Stat
    {
        get
        {
            lock (failures)
            {
                var blocked = failures.Keys.Count(IsBlocked);
                return new TProxiesStat(failures.Count - blocked, blocked);
            }
        }
    }
}
