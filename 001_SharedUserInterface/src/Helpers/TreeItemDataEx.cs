using MudBlazor;

namespace SharedUserInterface.Helpers
{
    /// <summary>
    /// MudBlazor 7 tree views take their items wrapped in TreeItemData; the item templates read the
    /// wrapped value back from the context's Value.
    /// </summary>
    public static class TreeItemDataEx
    {
        public static List<TreeItemData<T>> ToTreeItems<T>(this IEnumerable<T> values)
        {
            return values.Select(value => new TreeItemData<T> { Value = value }).ToList();
        }
    }
}
