using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class RefreshSalesRequest
    {
        public List<string> OrderIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
        public RunTimeEnvironmentEnum RunTimeEnvironment { get; set; }
    }
}
