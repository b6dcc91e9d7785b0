/*
 * Four bulk-edit groups, numbered 0 to 3 in declared order.
 */
namespace DordaNix.Library.DataAccess.Models.Shared;

public enum BulkEditGroupEnum
{
	CommonFields,
	TextFields,
	Pictures,
	ItemSpecifics
}
