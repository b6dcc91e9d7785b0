namespace DordaNix.Library.Api.Requests
{
    public class VariationPictureRequest
    {
        public string VariationSpecificValue { get; set; }
        public List<PictureRequest> Pictures { get; set; } = new List<PictureRequest>();
    }
}
