namespace DordaNix.Library.Api.Requests
{
    public class ResponseToMemberMessageRequest
    {
        public string Message { get; set; }
        public string Response { get; set; }
        public string RunTimeEnvironment { get; set; }
    }
}
