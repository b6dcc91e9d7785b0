
/*
 * Shapes for catalog product search results: each Product carries a title, photos, item specifics
 * and typed product identifiers, and FindProductsResponse wraps the list of products.
 */
namespace SharedUserInterface.Models
{
	public class Product
	{
		public string? DetailsURL { get; set; }

		public bool DisplayStockPhotos { get; set; }

		public int ItemCount { get; set; }

		public CatalogItemSpecific[] ItemSpecifics { get; set; }

		public ProductIDType[] ProductID { get; set; }

		public string? StockPhotoURL { get; set; }

		public string? Title { get; set; }
	}

	public class ProductIDType
	{
		public string? type { get; set; }

		public string? value { get; set; }
	}

	public class FindProductsResponse
	{
		public List<Product> Product { get; set; }
	}

	/// <summary>
	/// Value is a list because one specific can hold several values.
	/// </summary>
	public class CatalogItemSpecific()
	{
		public string? Name { get; set; }
		public List<string>? Value { get; set; }
	}
}
