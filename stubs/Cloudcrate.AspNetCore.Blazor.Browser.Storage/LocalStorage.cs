// Stand-in for Cloudcrate.AspNetCore.Blazor.Browser.Storage.LocalStorage (package not served): keeps
// the values in the browser's localStorage through IJSRuntime; strings are stored as they are, other
// values as JSON.
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Cloudcrate.AspNetCore.Blazor.Browser.Storage;

public class LocalStorage
{
    private readonly IJSRuntime jsRuntime;

    public LocalStorage(IJSRuntime jsRuntime)
    {
        this.jsRuntime = jsRuntime;
    }

    /// <summary>The stored string, or null when the key is not set.</summary>
    public Task<string?> GetItemAsync(string key)
        => jsRuntime.InvokeAsync<string?>("localStorage.getItem", key).AsTask();

    /// <summary>The stored JSON read back as T, or default(T) when the key is not set.</summary>
    public async Task<T?> GetItemAsync<T>(string key)
    {
        var json = await GetItemAsync(key).ConfigureAwait(false);
        return json == null ? default : JsonSerializer.Deserialize<T>(json);
    }

    public Task SetItemAsync(string key, string value)
        => jsRuntime.InvokeVoidAsync("localStorage.setItem", key, value).AsTask();

    public Task SetItemAsync<T>(string key, T value)
        => SetItemAsync(key, JsonSerializer.Serialize(value));

    public Task RemoveItemAsync(string key)
        => jsRuntime.InvokeVoidAsync("localStorage.removeItem", key).AsTask();

    public Task ClearAsync()
        => jsRuntime.InvokeVoidAsync("localStorage.clear").AsTask();
}
