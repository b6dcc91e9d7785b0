using DordaNix.Library.Types;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class PreferencesRequest
    {
        public AutoArchiveListingsPolicyEnum AutoArchiveListingsPolicy { get; set; }
        public DatabaseBackup Database { get; set; }
        public bool DoNotUpdatePriceOneBay { get; set; }
        public DuplicatePreferences Duplication { get; set; }
        public EditorCustomization Editor { get; set; }
        public FolderBehavior FolderBehavior { get; set; }
        public bool HideCommissionInConsignorReport { get; set; }
        public bool HideSalesOptions { get; set; }
        public bool HideSchedulingOptions { get; set; }
        public PictureUploadOptionsEnum SelectedPictureUploadOption { get; set; }
        public bool SyncEndListingsWithSameSku { get; set; }
        public int ThumbnailHeight { get; set; }
    }
}
