// Stand-in for the ShopifySharp package (not served here): the entities the project reads and writes.

namespace ShopifySharp
{
    public class Product
    {
        public long? Id { get; set; }
        public string Title { get; set; }
        public string BodyHtml { get; set; }
        public string Vendor { get; set; }
        public string ProductType { get; set; }
        public string Tags { get; set; }
        public string PublishedScope { get; set; }
        public DateTimeOffset? PublishedAt { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public IEnumerable<ProductVariant> Variants { get; set; }
        public IEnumerable<ProductOption> Options { get; set; }
        public IEnumerable<ProductImage> Images { get; set; }
        public IEnumerable<MetaField> Metafields { get; set; }
    }

    public class ProductVariant
    {
        public long? Id { get; set; }
        public long? ProductId { get; set; }
        public string Title { get; set; }
        public decimal? Price { get; set; }
        public string SKU { get; set; }
        public int? Position { get; set; }
        public string InventoryPolicy { get; set; }
        public string InventoryManagement { get; set; }
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public string Option3 { get; set; }
        public bool? Taxable { get; set; }
        public string Barcode { get; set; }
        public long? Grams { get; set; }
        public long? InventoryQuantity { get; set; }
        public long? InventoryItemId { get; set; }
        public bool? RequiresShipping { get; set; }
    }

    public class ProductOption
    {
        public long? Id { get; set; }
        public long? ProductId { get; set; }
        public string Name { get; set; }
        public int? Position { get; set; }
        public IEnumerable<string> Values { get; set; }
    }

    public class ProductImage
    {
        public long? Id { get; set; }
        public long? ProductId { get; set; }
        public int? Position { get; set; }
        public string Src { get; set; }
    }

    public class MetaField
    {
        public long? Id { get; set; }
        public string Namespace { get; set; }
        public string Key { get; set; }
        public object Value { get; set; }
        public string Type { get; set; }
    }

    public class Location
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public bool? Active { get; set; }
    }

    public class InventoryLevel
    {
        public long? LocationId { get; set; }
        public long? InventoryItemId { get; set; }
        public long? Available { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
    }

    public class Order
    {
        public long? Id { get; set; }
    }

    public class ProductCreateOptions
    {
        /// <summary>False creates the product hidden (not published).</summary>
        public bool? Published { get; set; }
    }
}

namespace ShopifySharp.Filters
{
    /// <summary>No filter fields are used by the project; a null or empty filter counts every product.</summary>
    public class ProductCountFilter { }

    /// <summary>Names the page to fetch: the cursor that a previous page's GetNextPageFilter gave.</summary>
    public class ListFilter<T>
    {
        public string PageInfo { get; set; }
    }
}

namespace ShopifySharp.Lists
{
    public class ListResult<T>
    {
        public IEnumerable<T> Items { get; }

        /// <summary>The cursor of the following page, or null on the last page.</summary>
        private readonly string nextPageInfo;

        internal ListResult(IEnumerable<T> items, string nextPageInfo = null)
        {
            Items = items;
            this.nextPageInfo = nextPageInfo;
        }

        public bool HasNextPage => nextPageInfo != null;

        public Filters.ListFilter<T> GetNextPageFilter() => HasNextPage ? new Filters.ListFilter<T> { PageInfo = nextPageInfo } : null;
    }
}
