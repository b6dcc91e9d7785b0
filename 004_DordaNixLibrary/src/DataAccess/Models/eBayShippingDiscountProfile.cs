/*
 * Keys a discount profile by eBay user and site id, with its id and names, and flags flat shipping
 * discounts apart from others.
 */
namespace DordaNix.Library.DataAccess.Models;

//contain our store level discount profiles
public class eBayShippingDiscountProfile : BaseModel
{
    public string? eBayUserId { get; set; }

    public string? SiteId { get; set; }

    public string? DiscountProfileId { get; set; }

    public string? DiscountProfileName { get; set; }

    public string? DiscountName { get; set; }

    public bool IsFlatShippingDiscount { get; set; }
}
