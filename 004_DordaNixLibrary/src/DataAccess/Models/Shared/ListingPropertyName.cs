namespace DordaNix.Library.DataAccess.Models.Shared;

public enum ListingPropertyName
{
	/// <summary>
	/// Holds one property name; its text is used where a property is referred to by name.
	/// </summary>
	SchedulingInterval
}
