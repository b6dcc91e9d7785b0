namespace DordaNix.Library.Api.Requests
{
    public class UpdateCustomerRequest
    {
        public string CustomerIdToUpdate { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public bool IsDesktop { get; set; }
        public string LastName { get; set; }
        public string TelephoneNumber { get; set; }
        public string MiddleInitial { get; set; }
    }
}
