namespace DordaNix.Library.Core
{
    /// <summary>
    /// Names of fields every stored document has.
    /// </summary>
    public static class GenericDataFieldNames
    {
        public const string PartitionKey = nameof(DataAccess.Models.BaseModel.PartitionKey);
    }
}
