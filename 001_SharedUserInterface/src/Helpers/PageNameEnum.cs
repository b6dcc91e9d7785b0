/*
 * Page identifiers whose numeric values follow declaration order, so reordering renumbers them.
 */
namespace SharedUserInterface.Helpers
{
    public enum PageNameEnum
    {
        ManageeBayAccounts,
        eBaySites,
        CustomFields,
        PaymentPolicies,
        ShippingPolicies,
        ReturnPolicies,
        Consignors,
        ConsignorPolicies

    }
}
