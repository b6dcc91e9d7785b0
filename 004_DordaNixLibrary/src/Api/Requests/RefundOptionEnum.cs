/*
 * Enumerates refund options for requests; MoneyBack is zero and MoneyBackOrReplacement one.
 */
namespace DordaNix.Library.Api.Requests
{
    public enum RefundOptionEnum
    {
        MoneyBack,
        MoneyBackOrReplacement
    }
}
