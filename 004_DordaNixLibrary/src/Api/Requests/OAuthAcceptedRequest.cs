namespace DordaNix.Library.Api.Requests
{
    public class OAuthAcceptedRequest
    {
        public string Code { get; set; }
        public string State { get; set; }
    }
}
