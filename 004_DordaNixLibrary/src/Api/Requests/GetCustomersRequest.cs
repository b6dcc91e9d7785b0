namespace DordaNix.Library.Api.Requests
{
    public class GetCustomersRequest
    {
        public string ContinuationToken { get; set; }
        public string CustomerId { get; set; }
        public DateTime? DateCreatedFrom { get; set; }
        public DateTime? DateCreatedTo { get; set; }
        public string EmailAddress { get; set; }
        public int MaxItemsToFetch { get; set; }
        public string Name { get; set; }
        public string ParentCustomerId { get; set; }
        public string StripeCustomerId { get; set; }
        public string TelephoneNumber { get; set; }
    }
}
