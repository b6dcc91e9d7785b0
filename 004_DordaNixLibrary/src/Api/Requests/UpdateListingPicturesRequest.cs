namespace DordaNix.Library.Api.Requests
{
    public class UpdateListingPicturesRequest
    {
        public bool IsTemplate { get; set; }
        public long ListingId { get; set; }
        public List<string> Mediums { get; set; } = new();
        public List<string> Thumbnails { get; set; } = new();
        public List<string> UploadedPaths { get; set; } = new();
        public List<string> UploadedPathsLocal { get; set; } = new();
    }
}
