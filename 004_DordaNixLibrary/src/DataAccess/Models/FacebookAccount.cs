namespace DordaNix.Library.DataAccess.Models;

public class FacebookAccount : BaseModel
{
    public string? AccountName { get; set; } // The name of the Facebook account
    /// <summary>
    /// Non-nullable but with no initializer, so it is null until set.
    /// </summary>
    public string AccessToken { get; set; } // The access token for the Facebook account
    public DateTime Expires { get; set; } // The expiration date of the access token
}
