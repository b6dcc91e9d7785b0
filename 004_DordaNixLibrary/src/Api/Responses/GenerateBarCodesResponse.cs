/*
 * Returns bar code data per listing or template: a title, an identifier type and value, and an
 * optional QR code string.
 */
namespace DordaNix.Library.Api.Responses
{
    public class GenerateBarCodesResponse
    {
        public List<BarCodeData> BarCodes { get; set; } = [];
    }

    public class BarCodeData
    {
        public long ListingId { get; set; }
        public bool IsTemplate { get; set; }
        public string? Title { get; set; }
        public string? IDType { get; set; }
        public string? IDValue { get; set; }
        public string? QRCode { get; set; }
    }
}
