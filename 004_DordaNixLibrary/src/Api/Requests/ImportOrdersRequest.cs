using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class ImportOrdersRequest
    {
        public string eBayUserID { get; set; }
        public DateTime? From { get; set; }
        public RunTimeEnvironmentEnum RunTimeEnvironment { get; set; }
        public DateTime? To { get; set; }
    }
}
