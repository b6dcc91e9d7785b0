/*
 * Three program kinds, numbered 0 through 2 in declaration order.
 */
namespace DordaNix.Library.eBayApi
{
    public enum ProgramTypeEnum
    {
        OUT_OF_STOCK_CONTROL, PARTNER_MOTORS_DEALER, SELLING_POLICY_MANAGEMENT
    }
}
