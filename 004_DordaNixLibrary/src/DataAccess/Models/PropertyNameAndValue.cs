/*
 * One named, typed property value with a title, tied to its group through NameValueGroupId.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class PropertyNameAndValue : BaseModel
    {
        public long NameValueId { get; set; }
        public long NameValueGroupId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
        public string Title { get; set; }
        public string DataType { get; set; }
    }
}
