using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class MarkOrderAsShippedRequest
    {
        public string OrderId { get; set; }
        public DateTime DateShipped { get; set; }
        public RunTimeEnvironmentEnum RunTimeEnvironment { get; set; }
    }
}
