namespace DordaNix.Library.Api.Requests
{
    public class CloudinaryAccountRequest
    {
        public string APIKey { get; set; }
        public string APISecret { get; set; }
        public string CloudName { get; set; }
    }
}
