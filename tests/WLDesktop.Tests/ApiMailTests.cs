using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.MySqlDb;
using DordaNix.Library.Types;
using MimeKit;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>
/// The account and report actions that reach the vendor's MySQL database (MariaDB, stubs/mariadb/start.sh) and send
/// mail (the SMTP stand-in, see MailStandIn), through WLSharedApiServices as the web API stand-in calls it.
/// </summary>
public class ApiMailTests
{
    private static async Task<(string CustomerId, string Email)> SignUp(DordaNix.Library.Api.SharedServices.WLSharedApiServices services, string password)
    {
        var email = $"{Guid.NewGuid():N}@example.com";
        var (_, customerId) = await services.CreateDesktopAppCustomer(new RegisterRequest
        {
            IsDesktop = true, FirstName = "Sam", LastName = "Lee", EmailAddress = email, VerifyEmailAddress = email,
            Password = password, Password2 = password, InitialSubscriptionLevel = "Beginner", AgreeToTerms = true,
        });
        return (customerId, email);
    }

    private static string Text(MimeMessage mail) => mail.HtmlBody ?? mail.TextBody;

    [Fact]
    public async Task ForgotPasswordMailsACodeAndThenANewPasswordThatSignsIn()
    {
        var services = ApiServicesHost.Create(out _);
        var (_, email) = await SignUp(services, "Secret-123");

        var otp = await services.SendOtpForPasswordResetAsync(email, true);
        Assert.Contains($"OTP to reset your account password is: {otp.Otp}", Text(await MailStandIn.WaitFor(email, "DordaNix account password reset OTP")));

        await services.ResetPasswordForDesktopUserAsync(email, null!, true);
        var mailed = Text(await MailStandIn.WaitFor(email, "DordaNix account password reset")).Split("Your new password is: ")[1].Split(' ')[0];
        var login = await services.LoginAsync(new LoginRequest { IsDesktop = true, EmailAddress = email, Password = mailed }, null!);
        Assert.Equal(email, login.LoginResponse.CustomerDetails.EmailAddress);
    }

    [Fact]
    public async Task ChangePasswordChangesItInBothDatabasesAndMailsTheCustomer()
    {
        var services = ApiServicesHost.Create(out _);
        var (customerId, email) = await SignUp(services, "Secret-123");
        var mySql = new MySqlDbManager(ApiServicesHost.MySqlConnectionString);
        await mySql.RegisterUser(long.Parse(customerId), new RegisterRequest { FirstName = "Sam", EmailAddress = email, Password = "Secret-123" });

        var result = await services.ChangePasswordForDesktopUserAsync(customerId, null!,
            new ChangePasswordRequest { CurrentPassword = "Secret-123", NewPassword = "Secret-456", VerifyNewPassword = "Secret-456" });

        Assert.Equal("Password was successfully changed", result);
        await services.LoginAsync(new LoginRequest { IsDesktop = true, EmailAddress = email, Password = "Secret-456" }, null!);
        var (inMySql, error) = await mySql.GetCustomerByUserIdOrEmailAsync(email, "Secret-456");
        Assert.Null(error);
        Assert.Equal(customerId, inMySql.CustomerId);
        await MailStandIn.WaitFor(email, "DordaNix account password changed");
    }

    [Fact]
    public async Task EditProfileSavesTheCustomerInBothDatabases()
    {
        var services = ApiServicesHost.Create(out var db);
        var (customerId, email) = await SignUp(services, "Secret-123");
        var mySql = new MySqlDbManager(ApiServicesHost.MySqlConnectionString);
        await mySql.RegisterUser(long.Parse(customerId), new RegisterRequest { FirstName = "Sam", EmailAddress = email, Password = "Secret-123" });

        await services.UpdateDesktopCustomerAsync(customerId,
            new UpdateCustomerRequest { EmailAddress = email, FirstName = "Samantha", LastName = "Lee", TelephoneNumber = "555-0100", IsDesktop = true });

        Assert.Equal("Samantha", (await db.GetDesktopCustomerById(customerId)).FirstName);
        Assert.Equal("Samantha", (await mySql.GetCustomerByIdAsync(long.Parse(customerId))).FirstName);
    }

    [Fact]
    public async Task ARowThatFailsToSaveKeepsItsChangesSoTheSaveCanBeRetried()
    {
        var mySql = new MySqlDbManager(ApiServicesHost.MySqlConnectionString);
        var taken = Random.Shared.Next(10_000_000, 99_999_999);
        await mySql.RegisterUser(taken, new RegisterRequest { FirstName = "Sam", EmailAddress = $"{Guid.NewGuid():N}@example.com", Password = "Secret-123" });
        var dt = await mySql.ExecuteSelectSQLAsync("SELECT * FROM Customer WHERE CustomerId = -900");
        var clash = dt.NewRow();
        clash["CustomerId"] = taken;
        clash["FirstName"] = "Ann";
        dt.Rows.Add(clash);
        var fine = dt.NewRow();
        fine["CustomerId"] = taken + 1;
        fine["FirstName"] = "Bob";
        dt.Rows.Add(fine);

        Assert.False(await mySql.SaveChangesAsync(dt, "Customer"));

        // The clash is settled by giving the new customer a free id, and the same table is saved again.
        clash["CustomerId"] = taken + 2;
        Assert.True(await mySql.SaveChangesAsync(dt, "Customer"));
        var saved = await mySql.ExecuteSelectSQLAsync($"SELECT FirstName FROM Customer WHERE CustomerId IN ({taken}, {taken + 1}, {taken + 2}) ORDER BY CustomerId");
        Assert.Equal(["Sam", "Bob", "Ann"], saved.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["FirstName"]));
    }

    [Fact]
    public async Task ContactUsMailsSupportWithTheAttachment()
    {
        var services = ApiServicesHost.Create(out _);
        var subject = $"Question {Guid.NewGuid():N}";

        await services.SendEmailToSupport("1234", new ContactUsRequest
        {
            EmailAddress = "sam@example.com", Category = "Other", Subject = subject, Message = "See the file",
            Attachment = "a,b;1,2"u8.ToArray(), AttachmentFileName = "data.csv", IsDesktop = true,
        });

        var mail = await MailStandIn.WaitFor("support@listing-app.example", subject);
        var attachment = Assert.IsAssignableFrom<MimePart>(Assert.Single(mail.Attachments));
        Assert.Equal("data.csv", attachment.FileName);
        using var content = new MemoryStream();
        await attachment.Content.DecodeToAsync(content);
        Assert.Equal("a,b;1,2", System.Text.Encoding.UTF8.GetString(content.ToArray()));
    }

    [Fact]
    public async Task SalesReportIsQueuedThenGeneratedByTheWorkerAndMailed()
    {
        var host = new JobsHost();
        var services = ApiServicesHost.Create(out _, onDatabase: host.Db);
        var email = $"{Guid.NewGuid():N}@example.com";
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId, EmailAddress = email, FirstName = "Sam" });

        await services.GenerateSalesReportAsync(host.CustomerId, new SalesReportRequest(), "log-1");
        var queued = Assert.Single(await host.Db.GetAllMessagesForActivityLogId(host.CustomerId, "log-1"));
        var stored = await host.RunThroughService(queued);

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        await MailStandIn.WaitFor(email, "Sales Report successfully generated");
    }

    [Fact]
    public async Task SalesReportOfAnOrderWhoseLinesTotalZeroIsGenerated()
    {
        var host = new JobsHost();
        var services = ApiServicesHost.Create(out _, onDatabase: host.Db);
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId, EmailAddress = $"{Guid.NewGuid():N}@example.com", FirstName = "Sam" });
        await host.Db.SaveListingAsync(host.CustomerId, new Listing { Title = "Free sample", eBayItemId = "111" });
        await host.Db.SaveTransaction(host.CustomerId, new Transaction { OrderId = "1", ItemId = "111", OrderLineItemId = "111-1", QuantityPurchased = 1, SalesTaxAmount = 1, CreatedDate = DateTime.UtcNow });

        await services.GenerateSalesReportAsync(host.CustomerId, new SalesReportRequest(), "log-1");
        var stored = await host.RunThroughService(Assert.Single(await host.Db.GetAllMessagesForActivityLogId(host.CustomerId, "log-1")));

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
    }

    [Fact]
    public async Task SalesReportKeepsTheCentsOfAFixedPercentageCommission()
    {
        var host = new JobsHost();
        var services = ApiServicesHost.Create(out _, onDatabase: host.Db);
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId, EmailAddress = $"{Guid.NewGuid():N}@example.com", FirstName = "Sam" });
        await host.Db.SaveConsignor(host.CustomerId, new Consignor { ConsignorId = 7, ConsignorName = "Ann Lee" });
        await host.Db.SaveConsignorPolicy(host.CustomerId, new ConsignorPolicy { ConsignorPolicyId = 5, PolicyName = "Standard",
            ConsignorPolicyRates = [new ConsignorPolicyRate { ConsignorPolicyId = 5, LineId = 1, PolicyType = PolicyTypeEnum.FixedPercentage, PercentOrAmount = 12.5m }] });
        await host.Db.SaveListingAsync(host.CustomerId, new Listing { Title = "Lamp", eBayItemId = "111" });
        await host.Db.SaveTransaction(host.CustomerId, new Transaction { OrderId = "1", ItemId = "111", OrderLineItemId = "111-1", QuantityPurchased = 1, TransactionPrice = 10.10m,
            ConsignorId = 7, ConsignorPolicyId = 5, CreatedDate = DateTime.UtcNow });

        await services.GenerateSalesReportAsync(host.CustomerId, new SalesReportRequest(), "log-1");
        var stored = await host.RunThroughService(Assert.Single(await host.Db.GetAllMessagesForActivityLogId(host.CustomerId, "log-1")));

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        var line = Assert.Single(await host.Db.GetSalesReportForCustomer(host.CustomerId, DateTime.MinValue, DateTime.MaxValue, null, true, null, null));
        // 12.5 % of 10.10 is 1.2625: 1.26 to the seller, 8.84 to the consignor.
        Assert.Equal((1.26m, 8.84m), (line.ConsignorCommission, line.AmountPayableToConsignor));
    }

    [Fact]
    public async Task SalesReportKeepsTheCentsOfTheItemCost()
    {
        var host = new JobsHost();
        var services = ApiServicesHost.Create(out _, onDatabase: host.Db);
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId, EmailAddress = $"{Guid.NewGuid():N}@example.com", FirstName = "Sam" });
        await host.Db.SaveListingAsync(host.CustomerId, new Listing { Title = "Lamp", eBayItemId = "111", AverageUnitCost = 2.75m });
        await host.Db.SaveTransaction(host.CustomerId, new Transaction { OrderId = "1", ItemId = "111", OrderLineItemId = "111-1", QuantityPurchased = 2, TransactionPrice = 10m, CreatedDate = DateTime.UtcNow });

        await services.GenerateSalesReportAsync(host.CustomerId, new SalesReportRequest(), "log-1");
        var stored = await host.RunThroughService(Assert.Single(await host.Db.GetAllMessagesForActivityLogId(host.CustomerId, "log-1")));

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        var line = Assert.Single(await host.Db.GetSalesReportForCustomer(host.CustomerId, DateTime.MinValue, DateTime.MaxValue, null, false, null, null));
        Assert.Equal(5.50m, line.ItemCost);
    }

    [Fact]
    public async Task SendBulkEmailsDeliversOneMailToEachCustomer()
    {
        var host = new JobsHost();
        var subject = $"News {Guid.NewGuid():N}";
        var emails = new List<string>();
        var message = host.Message(MessageTypeEnum.SendBulkEmails);
        message.Subject = subject;
        message.MessageBody = "We have news.";
        message.IsHtml = true;
        message.CustomerIds = [];
        foreach (var name in new[] { "Ann", "Bob" })
        {
            var customer = new Customer { CustomerId = Random.Shared.Next(10_000_000, 99_999_999).ToString(), FirstName = name, EmailAddress = $"{Guid.NewGuid():N}@example.com" };
            await host.Db.SaveCustomerAsync(customer);
            message.CustomerIds.Add(customer.CustomerId);
            emails.Add(customer.EmailAddress);
        }

        var stored = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        Assert.Contains("Hello <strong> Ann </strong>", Text(await MailStandIn.WaitFor(emails[0], subject)));
        Assert.Contains("Hello <strong> Bob </strong>", Text(await MailStandIn.WaitFor(emails[1], subject)));
    }
}
