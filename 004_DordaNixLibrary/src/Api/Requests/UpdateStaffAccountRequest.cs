namespace DordaNix.Library.Api.Requests
{
    public class UpdateStaffAccountRequest
    {
        public bool CanCreateListings { get; set; }
        public bool CanDeleteListings { get; set; }
        public bool CanEndListings { get; set; }
        public bool CanManageAutoListRules { get; set; }
        public bool CanManageAutoRelistRules { get; set; }
        public bool CanManageBusinessProfiles { get; set; }
        public bool CanManageDescriptionTemplates { get; set; }
        public bool CanManageeBayAccounts { get; set; }
        public bool CanManageeBaySites { get; set; }
        public bool CanManagePreferences { get; set; }
        public bool CanManageSalePromotions { get; set; }
        public bool CanManageSales { get; set; }
        public bool CanSubmitListings { get; set; }
        public bool CanViewConsignorReport { get; set; }
        public bool CanViewSalesReport { get; set; }
        public string FirstName { get; set; }
        public bool IsAdminstrator { get; set; }
        public bool IsEnabled { get; set; }
        public string LastName { get; set; }
        public string MiddleInitial { get; set; }
        public string TelephoneNumber { get; set; }
    }
}
