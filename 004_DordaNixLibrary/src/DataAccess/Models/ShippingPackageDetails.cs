namespace DordaNix.Library.DataAccess.Models
{
    public class ShippingPackageDetails
    {

    }
}
