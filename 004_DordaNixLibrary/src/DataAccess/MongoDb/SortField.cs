/*
 * Pairs a field name with a direction flag; by default the name is empty and the sort is not
 * ascending.
 */
namespace DordaNix.Library.DataAccess.MongoDb
{
    public sealed class SortField
    {
        public bool IsAscending { get; set; }

        public string FieldName { get; set; } = "";
    }
}
