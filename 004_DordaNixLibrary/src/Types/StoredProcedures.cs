namespace DordaNix.Library.Types
{
    /// <summary>
    /// Names of the stored procedures the database managers run.
    /// </summary>
    public static class StoredProcedures
    {
        public const string GetCountOfActivityLogs = "GetCountOfActivityLogs";
    }
}
