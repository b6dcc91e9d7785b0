/*
 * Picture record with uploaded, thumbnail and medium paths; the local uploaded path defaults to an
 * empty string rather than null.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class Picture
    {
        public long Sno { get; set; }
        public string UploadedPath { get; set; }
        public string ThumbnailPath { get; set; }
        public string MediumPath { get; set; }
        public string UploadedPathLocal { get; set; } = string.Empty;
    }
}
