using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Distributed;
using Azure.Core;

namespace DordaNix.Library.DataAccess;

/// <summary>
/// Wraps the distributed cache so that caching can never stop a request. In the desktop edition
/// every call does nothing and reads always miss.
/// </summary>
public sealed class CachingService
{
    public IDistributedCache DistributedCache { get; }

    public bool IsDesktop { get; }

    public CachingService(IConfiguration configuration, IDistributedCache distributedCache)
    {
        DistributedCache = distributedCache;
        // Only an explicit true enables desktop mode; a missing key gives null, which counts as
        // false.
        IsDesktop = configuration.GetValue<bool?>("IsDesktop") == true;
    }

    /// <summary>
    /// Callers must treat null as a miss, which is also what desktop mode and errors return.
    /// </summary>
    /// <summary>A read whose task later faults counts as a miss.</summary>
    private static Task<string?> MissOnFault(Task<string?> read) =>
        read.ContinueWith(t => t.IsCompletedSuccessfully ? t.Result : null, TaskScheduler.Default);

    /// <summary>A write whose task later faults is ignored, its exception observed.</summary>
    private static Task IgnoreFault(Task write) => write.ContinueWith(t => { _ = t.Exception; }, TaskScheduler.Default);

    public Task<string?> GetStringAsync(string key)
    {
        if (IsDesktop)
            return Task.FromResult(null as string);

        // The catch sees only exceptions thrown before the task is returned. A task that later
        // faults is turned into a miss by the continuation.
        try
        {
            return MissOnFault(DistributedCache.GetStringAsync(key));
        }
        catch (Exception) { }    //An exception getting a cached string doesn't ruin our process, ignore it

        return Task.FromResult(null as string);
    }

    public Task SetStringAsync(string key, string value)
    {
        if (IsDesktop)
            return Task.CompletedTask;

        try
        {
            return IgnoreFault(DistributedCache.SetStringAsync(key, value));
        }
        catch (Exception) { }   //An exception setting a cached string doesn't ruin our process, ignore it

        return Task.CompletedTask;
    }

    /// <summary>
    /// Synchronous, so it blocks on the cache while it removes the entry.
    /// </summary>
    public void Remove(string key)
    {
        if (IsDesktop)
            return;

        try
        {
            DistributedCache.Remove(key);
        }
        catch (Exception) { }   //An exception removing a cached string doesn't ruin our process, ignore it
    }

    /// <summary>
    /// Parts are joined with ':': ("user","7") becomes "user:7". Keys built here must use the same
    /// order as the matching Set and Remove calls.
    /// </summary>
    public Task<string?> GetStringAsync(string key1, string key2)
    {
        if (IsDesktop)
            return Task.FromResult(null as string);

        try
        {
            return MissOnFault(DistributedCache.GetStringAsync($"{key1}:{key2}"));
        }
        catch (Exception) { }    //An exception getting a cached string doesn't ruin our process, ignore it

        return Task.FromResult(null as string);
    }

    public Task SetStringAsync(string key1, string key2, string value)
    {
        if (IsDesktop)
            return Task.CompletedTask;

        try
        {
            return IgnoreFault(DistributedCache.SetStringAsync($"{key1}:{key2}", value));
        }
        catch (Exception) { }   //An exception setting a cached string doesn't ruin our process, ignore it

        return Task.CompletedTask;
    }

    public void Remove(string key1, string key2)
    {
        if (IsDesktop)
            return;

        try
        {
            DistributedCache.Remove($"{key1}:{key2}");
        }
        catch (Exception) { }   //An exception removing a cached string doesn't ruin our process, ignore it
    }

    /// <summary>
    /// A bool part renders as "True" or "False": ("a", true, "b") becomes "a:True:b".
    /// </summary>
    public Task<string?> GetStringAsync(string key1, bool key2, string key3)
    {
        if (IsDesktop)
            return Task.FromResult(null as string);

        try
        {
            // This key has the same shape as the three-string overload, so ("a","True","b")
            // reaches the same entry.
            return MissOnFault(DistributedCache.GetStringAsync($"{key1}:{key2}:{key3}"));
        }
        catch (Exception) { }    //An exception getting a cached string doesn't ruin our process, ignore it

        return Task.FromResult(null as string);
    }

    public Task SetStringAsync(string key1, bool key2, string key3, string value)
    {
        if (IsDesktop)
            return Task.CompletedTask;

        try
        {
            return IgnoreFault(DistributedCache.SetStringAsync($"{key1}:{key2}:{key3}", value));
        }
        catch (Exception) { }   //An exception setting a cached string doesn't ruin our process, ignore it

        return Task.CompletedTask;
    }

    public void Remove(string key1, bool key2, string key3)
    {
        if (IsDesktop)
            return;

        try
        {
            DistributedCache.Remove($"{key1}:{key2}:{key3}");
        }
        catch (Exception) { }   //An exception removing a cached string doesn't ruin our process, ignore it
    }

    /// <summary>
    /// Three-part key: ("a","b","c") becomes "a:b:c".
    /// </summary>
    public Task<string?> GetStringAsync(string key1, string key2, string key3)
    {
        if (IsDesktop)
            return Task.FromResult(null as string);

        try
        {
            return MissOnFault(DistributedCache.GetStringAsync($"{key1}:{key2}:{key3}"));
        }
        catch (Exception) { }    //An exception getting a cached string doesn't ruin our process, ignore it

        return Task.FromResult(null as string);
    }

    public Task SetStringAsync(string key1, string key2, string key3, string value)
    {
        if (IsDesktop)
            return Task.CompletedTask;

        try
        {
            return IgnoreFault(DistributedCache.SetStringAsync($"{key1}:{key2}:{key3}", value));
        }
        catch (Exception) { }   //An exception setting a cached string doesn't ruin our process, ignore it

        return Task.CompletedTask;
    }

    public void Remove(string key1, string key2, string key3)
    {
        if (IsDesktop)
            return;

        try
        {
            DistributedCache.Remove($"{key1}:{key2}:{key3}");
        }
        catch (Exception) { }   //An exception removing a cached string doesn't ruin our process, ignore it
    }

    /// <summary>
    /// Four-part key: ("a","b","c","d") becomes "a:b:c:d".
    /// </summary>
    public Task<string?> GetStringAsync(string key1, string key2, string key3, string key4)
    {
        if (IsDesktop)
            return Task.FromResult(null as string);

        try
        {
            return MissOnFault(DistributedCache.GetStringAsync($"{key1}:{key2}:{key3}:{key4}"));
        }
        catch (Exception) { }    //An exception getting a cached string doesn't ruin our process, ignore it

        return Task.FromResult(null as string);
    }

    public Task SetStringAsync(string key1, string key2, string key3, string key4, string value)
    {
        if (IsDesktop)
            return Task.CompletedTask;

        try
        {
            return IgnoreFault(DistributedCache.SetStringAsync($"{key1}:{key2}:{key3}:{key4}", value));
        }
        catch (Exception) { }   //An exception setting a cached string doesn't ruin our process, ignore it

        return Task.CompletedTask;
    }

    public void Remove(string key1, string key2, string key3, string key4)
    {
        if (IsDesktop)
            return;

        try
        {
            DistributedCache.Remove($"{key1}:{key2}:{key3}:{key4}");
        }
        catch (Exception) { }   //An exception removing a cached string doesn't ruin our process, ignore it
    }
}
