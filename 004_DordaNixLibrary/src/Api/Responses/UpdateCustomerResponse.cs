namespace DordaNix.Library.Api.Responses
{
    public class UpdateCustomerResponse
    {

    }
}
