namespace DordaNix.Library.DataAccess.Models.Shared
{
    public class WLBlobItem
    {
        public long? ContentLength { get; set; }
        public DateTimeOffset? CreatedOn { get; set; }
        public DateTimeOffset? DeletedOn { get; set; }
        public DateTimeOffset? LastAccessedOn { get; set; }
        public DateTimeOffset? LastModified { get; set; }
        public IDictionary<string, string> MetaData { get; set; }
        public string Name { get; set; }
        public string Prefix { get; set; }
    }
}
