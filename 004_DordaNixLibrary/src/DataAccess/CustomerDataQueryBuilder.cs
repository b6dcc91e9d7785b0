namespace DordaNix.Library.DataAccess
{
    /// <summary>
    /// Builds a query over the customer data collection.
    /// </summary>
    public class CustomerDataQueryBuilder
    {
    }
}
