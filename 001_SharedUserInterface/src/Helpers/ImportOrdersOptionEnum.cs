/*
 * Options for which orders to import; All, value zero, is the default.
 */
namespace SharedUserInterface.Helpers
{
    public enum ImportOrdersOptionEnum
    {
        All,
        CreatedWithinDateRange
    }
}
