/*
 * Carries the rendered HTML of a listing preview.
 */
namespace DordaNix.Library.Api.Responses
{
    public class ListingPreviewResponse
    {
        public string? HTMLContent { get; set; }
    }
}
