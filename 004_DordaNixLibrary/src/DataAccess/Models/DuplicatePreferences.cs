namespace DordaNix.Library.DataAccess.Models
{
    public class DuplicatePreferences
    {
        public bool DoNotCopyPictures { get; set; }
        public bool DoNotCopyTitle { get; set; }
        public bool DoNotCopyConditionDescription { get; set; }
        public bool DoNotCopyDescription { get; set; }
        public bool DoNotCopySku { get; set; }
        public bool AppendRandomString { get; set; }
    }
}
