namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// One named setting of a customer, its value kept as text.
    /// </summary>
    public class Setting : BaseModel
    {
        public long SettingId { get; set; }
        public string SettingName { get; set; } = string.Empty;
        public string? SettingValue { get; set; }
        public string? SiteId { get; set; }
    }
}
