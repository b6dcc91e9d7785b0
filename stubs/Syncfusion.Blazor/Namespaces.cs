// Stand-in for the namespaces of Syncfusion.Blazor that are imported with `using` but none of whose
// types is used (package not served). A namespace exists only through a type declared in it.
namespace Syncfusion.Blazor.RichTextEditor
{
    internal static class NamespaceMarker { }
}

namespace Syncfusion.Blazor.Navigations
{
    internal static class NamespaceMarker { }
}
