/*
 * Holds one setting as a numeric id with a string name and value.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ClientSetting : BaseModel
    {
        public long SettingId { get; set; }

        public string SettingName { get; set; }

        public string SettingValue { get; set; }
    }
}
