using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// The customer's preferences, one document per customer. The parts start filled in, since
    /// an update copies the request's fields onto them one by one.
    /// </summary>
    public class Preferences : BaseModel
    {
        public AutoArchiveListingsPolicyEnum AutoArchiveListingsPolicy { get; set; }
        public DatabaseBackup Database { get; set; } = new();
        public bool DoNotUpdatePriceOneBay { get; set; }
        public DuplicatePreferences Duplication { get; set; } = new();
        public EditorCustomization Editor { get; set; } = new();
        public FolderBehavior FolderBehavior { get; set; } = new();
        public bool HideCommissionInConsignorReport { get; set; }
        public bool HideSalesOptions { get; set; }
        public bool HideSchedulingOptions { get; set; }
        public PictureUploadOptionsEnum SelectedPictureUploadOption { get; set; }
        public bool SyncEndListingsWithSameSku { get; set; }
        public int ThumbnailHeight { get; set; }
    }
}
