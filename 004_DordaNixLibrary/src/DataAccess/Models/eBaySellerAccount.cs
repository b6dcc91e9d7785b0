namespace DordaNix.Library.DataAccess.Models;

using DordaNix.Library.eBayApi.KeyManagementApi;

//this class represents the data we keep in the back-end. Its almost the same as the data we have in eBay tokens document.
public class eBaySellerAccount : BaseModel
{
    #region Properties

    //the userId is split into two fields: the raw value and the userIdLowe that always has all lower characters.
    private string _userId = string.Empty;
    private string? _newUserId;

    public string UserId
    {
        get { return _userId; }
        // Setting UserId always rewrites UserIdLower, so the two stay in step; assigning null here
        // throws on ToLowerInvariant.
        set
        {
            _userId = value;
            UserIdLower = _userId.ToLowerInvariant();
        }
    }

    /// <summary>
    /// Has a public setter, so a direct write or a deserializer that sets it after UserId can leave
    /// it out of step with UserId.
    /// </summary>
    public string UserIdLower { get; set; } = string.Empty;

    public string eBayAuthToken { get; set; } = string.Empty;

    //get;set at Cosmos layer and never used at ebay api layer
    public DateTime? HardExpirationTime { get; set; }

    //converted to instanceof(Datetime) at Servicemodel layer 
    public DateTime? AccessTokenExpiresAt
    {
        // Alias with no storage of its own: reading or writing this reads or writes
        // HardExpirationTime, so both names always hold the same value.
        get { return HardExpirationTime; }
        set { HardExpirationTime = value; }
    }

    //converted to instanceof(Datetime) at Servicemodel layer 
    public DateTime? LastUpdatedOn { get; set; }

    public string Site { get; set; } = string.Empty;

    public string? BillingEmail { get; set; }

    public string? Email { get; set; }

    //converted to instanceof(DateTime) at Servicemodel layer
    public DateTime? RegistrationDate { get; set; }

    public string? FeedbackRatingStar { get; set; }

    //converted to instanceof(Int32) at Servicemodel layer  
    public int? FeedbackScore { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer   
    public Boolean MotorsDealer { get; set; }

    public string? PayPalAccountLevel { get; set; }

    public string? PayPalAccountStatus { get; set; }

    public string? PayPalAccountType { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public Boolean DomesticRateTable { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer   
    public Boolean QualifiedForAuctionOneDayDuration { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public Boolean QualifiesForBuyItNow { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public bool QualifiesForBuyItNowMultiple { get; set; }

    //convert to boolean at cosmos layer and never used at ebay api layer
    public Boolean QualifiesForVariations { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public Boolean StoreOwner { get; set; }

    public string? StoreSite { get; set; }

    public string? StoreURL { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public Boolean TopRatedSeller { get; set; }

    public string? SkypeId { get; set; }

    public string? UserSubscription { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public Boolean SellerProfileOptedIn { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public Boolean OfferGlobalShippingProgramPreference { get; set; }

    public string? NewUserId
    {
        get { return _newUserId; }
        // A null or whitespace value leaves NewUserIdLower as it was, so clearing NewUserId does
        // not clear the lower-case copy.
        set
        {
            _newUserId = value;
            if (!string.IsNullOrWhiteSpace(_newUserId))
            {
                // For example "Seller_ABC" gives "seller_abc"; lowering is culture-invariant, so
                // the result does not depend on the server locale.
                NewUserIdLower = _newUserId.ToLowerInvariant();
            }
        }
    }

    //will be created only if NewUserId != null;
    public string? NewUserIdLower { get; set; }

    //converted to instanceof(DateTime) at Servicemodel layer  
    public DateTime? DateCreated { get; set; }

    public string? BusinessName { get; set; }

    public string? CityName { get; set; }

    public string? Country { get; set; }

    public string? CountryName { get; set; }

    public string? Name { get; set; }

    public string? Phone { get; set; }

    public string? PostalCode { get; set; }

    public string? StateOrProvince { get; set; }

    public string? Street { get; set; }

    public string? Street1 { get; set; }

    public string? Street2 { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public Boolean IsOAuth2Token { get; set; }

    //converted to instanceof(Boolean) at Servicemodel layer  
    public Boolean OutOfStockControlPreference { get; set; }

    //not a ebay api property. Instead internal use only
    public String? RefreshToken { get; set; }

    #region internally used properties
    //get;set at Cosmos layer and never used at ebay api layer
    public DateTime? RefreshTokenExpiresAt { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public DateTime? ListingsRefreshedUpto { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public DateTime? OrdersImportedUpto { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public DateTime? OrdersRefreshedUpto { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public DateTime? AccountEntriesProcessedUpto { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public bool NeedsReAuth { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public bool IsIgnored { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public DateTime? LastRefreshedFromeBayAt { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public string? Error { get; set; }

    //get;set at Cosmos layer and never used at ebay api layer
    public string? ErrorMessage { get; set; }

    //user's signing key. If we have the private key then we can sign a message to eBay ,using which they can verify our identity. We do this to make sure the our token is not stolen.
    public SigningKey? SigningKey { get; set; }
    #endregion internally used properties



    #endregion
}
