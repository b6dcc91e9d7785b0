/*
 * Titled, typed group that PropertyNameAndValue rows reference by NameValueGroupId, with an
 * optional BTCISPresetId.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class PropertyNameAndValueGroup : BaseModel
    {
        public long NameValueGroupId { get; set; }
        public string GroupTitle { get; set; }
        public string GroupType { get; set; }
        public int? BTCISPresetId { get; set; }
    }
}
