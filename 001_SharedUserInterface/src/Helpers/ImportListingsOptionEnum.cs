/*
 * Options for choosing which listings to import: all, by date, or specified.
 */
namespace SharedUserInterface.Helpers
{
    public enum ImportListingsOptionEnum
    {
        All,
        WithinStartDateRange,
        WithinEndDateRange,
        OnlySpecifiedListings

    }
}
