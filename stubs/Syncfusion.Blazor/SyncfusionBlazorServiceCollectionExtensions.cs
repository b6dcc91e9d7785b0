// Stand-in for Syncfusion.Blazor's AddSyncfusionBlazor() (package not served). No Syncfusion
// component exists in the stand-in, so there are no services to register.
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor;

public static class SyncfusionBlazorServiceCollectionExtensions
{
    public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services)
        => services;
}
