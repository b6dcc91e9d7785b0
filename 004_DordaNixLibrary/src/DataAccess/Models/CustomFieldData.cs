namespace DordaNix.Library.DataAccess.Models
{
    public class CustomFieldData
    {
        public string CFName { get; set; }
        public string CFType { get; set; }
    }
}
