/*
 * Sixteen value kinds, String (0) through Guid (15), in declared order.
 */
namespace DordaNix.Library.Types;

public enum DataTypeEnum
{
	String,
	Memo,
	DirPath,
	Url,
	PictureUrl,
	Date,
	DateTime,
	Boolean,
	Number,
	Decimal,
	Amount,
	Quantity,
	Percentage,
	TimeSpan,
	List,
	Guid
}
