/*
 * Enumerates cancellation reasons for requests; members take default ordinals,
 * MissingNeededFeatures zero through Other five.
 */
namespace DordaNix.Library.Api.Requests
{
    public enum CancelationReasonEnum
    {
        MissingNeededFeatures,
        Slow,
        Expensive,
        PoorCustomerSupport,
        DifficultToUse,
        Other
    }
}
