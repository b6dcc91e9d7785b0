namespace DordaNix.Library.Api.Requests
{
    public class ResponseToMemberMessageRequest
    {
        public DataAccess.Models.MemberMessage Message { get; set; }
        public string Response { get; set; }
        public string RunTimeEnvironment { get; set; }
    }
}
