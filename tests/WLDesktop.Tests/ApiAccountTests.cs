using System.IdentityModel.Tokens.Jwt;
using System.Text;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Exceptions;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace WLDesktop.Tests;

public class ApiAccountTests
{
    [Fact]
    public async Task DesktopSignUpStoresTheCustomerAndSignInChecksThePassword()
    {
        var services = ApiServicesHost.Create(out _);
        var signUp = new RegisterRequest
        {
            IsDesktop = true, FirstName = "Sam", EmailAddress = "sam@example.com", VerifyEmailAddress = "sam@example.com",
            Password = "Secret-123", Password2 = "Secret-123", InitialSubscriptionLevel = "Beginner", AgreeToTerms = true,
        };
        var (_, customerId) = await services.CreateDesktopAppCustomer(signUp);

        var login = await services.LoginAsync(new LoginRequest { IsDesktop = true, EmailAddress = "sam@example.com", Password = "Secret-123" }, null!);
        Assert.Equal(customerId, login.CustomerId);
        Assert.False(login.LoginResponse.CustomerDetails.IsCSLoggedIn);

        await Assert.ThrowsAsync<InvalidInputDataException>(() =>
            services.LoginAsync(new LoginRequest { IsDesktop = true, EmailAddress = "sam@example.com", Password = "Secret-124" }, null!));
        var again = await Assert.ThrowsAsync<InvalidInputDataException>(() => services.CreateDesktopAppCustomer(signUp));
        Assert.Contains("Email is already in use", again.Message);
    }

    [Fact]
    public async Task SignInTokenIsSignedWithTheKeyOfTheTokenSigningKeySetting()
    {
        var services = ApiServicesHost.Create(out _);
        await services.CreateDesktopAppCustomer(new RegisterRequest
        {
            IsDesktop = true, FirstName = "Kim", EmailAddress = "kim@example.com", VerifyEmailAddress = "kim@example.com",
            Password = "Secret-123", Password2 = "Secret-123", InitialSubscriptionLevel = "Beginner", AgreeToTerms = true,
        });

        var login = await services.LoginAsync(new LoginRequest { IsDesktop = true, EmailAddress = "kim@example.com", Password = "Secret-123" }, null!);

        new JwtSecurityTokenHandler().ValidateToken(login.LoginResponse.Token, new TokenValidationParameters
        {
            ValidateIssuer = false, ValidateAudience = false,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(ApiServicesHost.TokenSigningKey)),
        }, out _);
    }
}
