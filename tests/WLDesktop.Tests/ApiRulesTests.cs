using System.Security.Cryptography;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Validators;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using Xunit;

namespace WLDesktop.Tests;

public class ApiRulesTests
{
    [Fact]
    public void EncryptedStringDecryptsOnlyWithTheSameCustomerAndPasswordEncryptionIsStable()
    {
        var encrypted = "query text".EncryptString("1234");
        Assert.Equal("query text", encrypted.DecryptString("1234"));
        Assert.NotEqual(encrypted, "query text".EncryptString("1234"));  // a fresh IV each time
        // Another customer's key fails the padding check, or (about once in 256 IVs) passes it with other text.
        string? otherCustomers;
        try { otherCustomers = encrypted.DecryptString("5678"); } catch (CryptographicException) { otherCustomers = null; }
        Assert.NotEqual("query text", otherCustomers);

        // The sign-in compares the stored password with Encrypt of the one typed.
        Assert.Equal(UtilsType.Encrypt("secret"), UtilsType.Encrypt("secret"));
        Assert.NotEqual(UtilsType.Encrypt("secret"), UtilsType.Encrypt("Secret"));
    }

    [Theory]
    [InlineData(1, 1, 200, SubscriptionLevelEnum.FreePack)]
    [InlineData(1, 1, 600, SubscriptionLevelEnum.Bronze)]
    [InlineData(2, 3, 4000, SubscriptionLevelEnum.Gold)]
    [InlineData(12, 15, 50000, SubscriptionLevelEnum.Enterprise150)]  // plan 4 has no 125 tier
    public void MinimumSubscriptionLevelIsTheLowestWhoseQuotasCoverTheCounts(int sites, int accounts, long listings, SubscriptionLevelEnum expected)
    {
        Assert.Equal(expected, UtilsType.DetermineMinimumSubscriptionLevelNeeded(true, sites, accounts, listings));
    }

    [Theory]
    [InlineData("", "a@x.com", "pw", "pw", true, "EmailAddressIsRequired")]
    [InlineData("a@x.com", "b@x.com", "pw", "pw", true, "EmailAddressesMustMatch")]
    [InlineData("taken@x.com", "taken@x.com", "pw", "pw", true, "EmailAddressAlreadyTaken")]
    [InlineData("a@x.com", "a@x.com", "pw", "pw2", true, "PasswordsMustMatch")]
    [InlineData("a@x.com", "a@x.com", "pw", "pw", false, "MustAgreeToTermsOfUse")]
    [InlineData("a@x.com", "a@x.com", "pw", "pw", true, null)]
    public async Task NewCustomerIsRefusedWithTheFirstFailingRule(string email, string verifyEmail, string password, string password2, bool agree, string? expectedKey)
    {
        var db = MongoStandIn.CreateManager(out _);
        await db.SaveCustomerAsync(new Customer { CustomerId = "1234", EmailAddress = "taken@x.com" });
        var request = new RegisterRequest { EmailAddress = email, VerifyEmailAddress = verifyEmail, Password = password, Password2 = password2,
            FirstName = "Ann", LastName = "Lee", TelephoneNumber = "0123", AgreeToTerms = agree, IsDesktop = true };

        var result = await new NewCustomerValidator(MongoStandIn.Localizer, db, request).ValidateAsync(request);

        Assert.Equal(expectedKey == null ? [] : new[] { MongoStandIn.Localizer[expectedKey].Value }, result.Errors.Select(e => e.ErrorMessage));
    }

    [Theory]
    [InlineData("Size", "XL", null)]
    [InlineData("Colour", "Red", "CustomFieldNameIsInvalid")]
    [InlineData("Size", "", "MustBeEntered")]
    public async Task ConsignorCustomFieldsMustBeDefinedConsignorFieldsWithValues(string name, string value, string? expectedKey)
    {
        var db = MongoStandIn.CreateManager(out _);
        await db.SaveCustomFieldAsync("1234", new CustomField { CFType = $"{CustomFieldTypeEnum.Consignors}", CFName = "Size" });
        await db.SaveCustomFieldAsync("1234", new CustomField { CFType = $"{CustomFieldTypeEnum.Products}", CFName = "Colour" });
        var consignor = new Consignor { ConsignorName = "Ann", CustomFields = [new NameAndValue { Name = name, Value = value }] };

        var result = await new AddConsignorValidator("1234", MongoStandIn.Localizer, db).ValidateAsync(consignor);

        Assert.Equal(expectedKey == null ? [] : new[] { MongoStandIn.Localizer[expectedKey].Value }, result.Errors.Select(e => e.ErrorMessage));
    }
}
