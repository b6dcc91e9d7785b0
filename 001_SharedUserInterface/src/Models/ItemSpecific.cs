/*
 * Describes one named item specific: the values it may take, the values chosen, where it is used,
 * whether it is required and how many values it allows.
 */
namespace SharedUserInterface.Models
{
	public class ItemSpecific
	{
		public string Name { get; set; } = string.Empty;
		public List<string> AvailableValues { get; set; } = new();
		public List<string> SelectedValues { get; set; } = new();

		public bool IsRequired { get; set; }
		public bool IsSelected { get; set; }

		public bool IsUsedByItemSpecifics { get; set; }
		public bool IsUsedByVariations { get; set; }
		public bool IsUserCreated { get; set; }

		public int MinValues { get; set; }
		public int MaxValues { get; set; }
		public string? SelectionMode { get; set; }
		public bool IsVariationName { get; set; } // True if this is the name of variation

		/// <summary>
		/// Summary text, for example Name "Color" with Red and Blue selected gives: Selected Values
		/// for 'Color': Red,Blue.
		/// </summary>
		public override string ToString()
		{
			return $"Selected Values for '{Name}': {string.Join(",", SelectedValues)}";
		}
	}
}
