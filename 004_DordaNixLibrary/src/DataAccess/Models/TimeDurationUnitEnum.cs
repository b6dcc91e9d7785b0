/*
 * Four duration units, from YEAR (0) down to HOUR (3).
 */
namespace DordaNix.Library.DataAccess.Models;

public enum TimeDurationUnitEnum
{
	YEAR,
	MONTH,
	DAY,
	HOUR
}
