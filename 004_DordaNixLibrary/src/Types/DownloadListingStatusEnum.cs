/*
 * Three listing filters, Active, Ended and ActiveAndEnded, numbered 0 to 2.
 */
namespace DordaNix.Library.Types;

public enum DownloadListingStatusEnum
{
	Active,
	Ended,
	ActiveAndEnded
}
