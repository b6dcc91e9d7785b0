// Stand-in for the package's AddHotKeys2() registration (package not served).
using Microsoft.Extensions.DependencyInjection;
using Toolbelt.Blazor.HotKeys2;

namespace Toolbelt.Blazor.Extensions.DependencyInjection;

public static class HotKeys2ServiceCollectionExtensions
{
    public static IServiceCollection AddHotKeys2(this IServiceCollection services)
        => services.AddScoped<HotKeys>();
}
