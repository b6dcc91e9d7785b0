/*
 * Chooses paid, unpaid or both consignors, valued 0 to 2.
 */
namespace SharedUserInterface.Helpers;

public enum ConsignorPaidStatusEnum
{
    OnlyPaidConsignors,
    OnlyUnpaidConsignors,
    BothPaidAndUnpaidConsignors
}
