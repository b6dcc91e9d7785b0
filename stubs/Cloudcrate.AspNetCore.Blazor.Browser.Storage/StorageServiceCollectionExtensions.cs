// Stand-in for the package's AddStorage() registration (package not served).
using Microsoft.Extensions.DependencyInjection;

namespace Cloudcrate.AspNetCore.Blazor.Browser.Storage;

public static class StorageServiceCollectionExtensions
{
    /// <summary>Registers LocalStorage per scope, like the IJSRuntime it uses.</summary>
    public static IServiceCollection AddStorage(this IServiceCollection services)
        => services.AddScoped<LocalStorage>();
}
