namespace DordaNix.Library.DataAccess.Models
{
    public class FolderBehavior
    {
        public bool AllowFolderSeparation { get; set; }
        public bool EnforceOneItemOneFolderPolicy { get; set; } = true;
        public bool ShowListingsFolder { get; set; }
        public bool ShowListingTemplatesFolder { get; set; }
        public bool ShowSalesFolder { get; set; }
    }
}
