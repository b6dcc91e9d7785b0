namespace DordaNix.Library.Api.Requests
{
    public class LoginRequest
    {
        public string ApiKey { get; set; }
        public string EmailAddress { get; set; }
        public bool IsDesktop { get; set; }
        public int NumAccounts { get; set; }
        public int NumActiveListings { get; set; }
        public int NumSites { get; set; }
        public string Password { get; set; }
        public string WLVersionInUse { get; set; }
    }
}
