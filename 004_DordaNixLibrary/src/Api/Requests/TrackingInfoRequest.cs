using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class TrackingInfoRequest
    {
        public RunTimeEnvironmentEnum RunTimeEnvironment { get; set; }
        public IList<string> ShippingCarriers { get; set; }
        public IList<string> TrackingNumbers { get; set; }
    }
}
