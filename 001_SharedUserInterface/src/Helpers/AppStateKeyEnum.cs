/*
 * Enumerates keys for app state; members take values 0 to 9 in declared order.
 */
namespace SharedUserInterface.Helpers;

public enum AppStateKeyEnum
{
    BulkEditListingsIds,
    BulkEditListingTemplatesIds,
    DraggedListingIds,
    DraggedListingTemplateIds,
    DraggedOrderIds,
    AllSelected,
    Query,
    OrderIds,
    OrderLineItemIds,
    DraggedIdsAreListingTemplates
}
