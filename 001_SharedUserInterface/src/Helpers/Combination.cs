/*
 * Holds one variation's stock counts, prices and product identifier, with its attribute values
 * keyed by attribute name.
 */
namespace SharedUserInterface.Helpers
{
	public class Combination
	{
		public long Id { get; set; }
		public string? SKU { get; set; }
		public int QuantityAvailable { get; set; }
		public int QuantitySold { get; set; }
		public decimal Price { get; set; }
		public decimal? OriginalRetailPrice { get; set; }
		public string? ProductIdType { get; set; }
		public string? ProductIdValue { get; set; }
		public Dictionary<string, string> ValueByName { get; set; } = new();
		/// <summary>
		/// Read-only indexer over ValueByName; a name that is not present throws
		/// KeyNotFoundException instead of returning null.
		/// </summary>
		public string this[string name] => ValueByName[name];
	}
}
