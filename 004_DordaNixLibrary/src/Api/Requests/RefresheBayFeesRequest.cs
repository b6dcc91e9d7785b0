using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class RefresheBayFeesRequest
    {
        public string eBayUserId { get; set; }
        public DateTime? EndDate { get; set; }
        public RunTimeEnvironmentEnum RunTimeEnvironment { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
