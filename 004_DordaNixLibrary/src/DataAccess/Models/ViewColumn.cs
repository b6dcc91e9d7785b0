namespace DordaNix.Library.DataAccess.Models
{
    public class ViewColumn
    {
        public string ColumnName { get; set; }
        public int DisplayIndex { get; set; }
        public string ExportAsColumnName { get; set; }
        public string TableName { get; set; }
    }
}
