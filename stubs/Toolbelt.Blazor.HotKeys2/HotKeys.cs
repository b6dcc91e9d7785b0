// Stand-in for Toolbelt.Blazor.HotKeys2.HotKeys (package not served). The UI registers no hot keys,
// so the service has no members.
namespace Toolbelt.Blazor.HotKeys2;

public class HotKeys
{
}
