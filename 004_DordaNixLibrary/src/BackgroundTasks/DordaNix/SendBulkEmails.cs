/*
 * Sends one email to each customer in a list taken from a queue message. RunAsync initializes from
 * the message and creates an activity log that holds the request. It then passes the recipient
 * ids, subject, body and HTML flag to SendEmailBroadcast. SendEmailBroadcast looks up each id,
 * wraps the body in a fixed HTML template through SendEmailToCustomer, and pauses for one second
 * between sends. The finally block marks the queue message completed and saves the activity log if
 * one exists.
 */
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.BackgroundTasks.DordaNix;

public class SendBulkEmails : BaseFunction
{
    public SendBulkEmails(IDbManager db, IStringLocalizer<LocalizedMessages> localizer,
        IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
        : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = this.GetLogger<SendBulkEmails>();
    }

    public override async Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
        var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

        await RunAsync(qm).ConfigureAwait(false);
    }

    public async Task RunAsync(QueueMessage qm)
    {
        try
        {
            await Init(qm).ConfigureAwait(false);
            if (queueMessage == null) return;

            ValidateRequest();

            // The log is created only after validation, so a failure before this point creates no
            // log here.
            activityLog = new ActivityLog(ActivityTypeEnum.SendBulkEmails, queueMessage.CustomerId)
            {
                EmployeeCustomerId = queueMessage.EmployeeCustomerId,
            };
            activityLog.InputData.Add("request", queueMessage);

            await SendEmailBroadcast(new SendEmailBroadcastRequest
            {
                CustomerIds = queueMessage.CustomerIds,
                Subject = queueMessage.Subject,
                MessageBody = queueMessage.MessageBody,
                IsHtml = queueMessage.IsHtml,
            }).ConfigureAwait(false);
            // SendEmailBroadcast catches its own exceptions, so this line runs whenever it
            // returns, however many individual sends failed.
            activityLog.IsSuccessful = true;
        }
        catch (Exception e)
        {
            // Main handler
            codingError = await HandleException(queueMessage, e).ConfigureAwait(false);
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            // This null check covers runs that failed before the activity log was created.
            if (activityLog != null)
            {
                await db.SaveActivityLog(activityLog).ConfigureAwait(false);
            }
        }
    }

    public async Task SendEmailBroadcast(SendEmailBroadcastRequest request)
    {
        try
        {
            // Only the first customer who is actually found gets the Cc. For example, with ids [5,
            // 8, 9] and customer 5 not found, customer 8 is copied and customer 9 is not.
            var isFirst = true;
            foreach (var customerId in request.CustomerIds)
            {
                // Ids with no matching online customer are skipped with no delay.
                var c = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);
                if (c is not null)
                {
                    try
                    {
                        // A failure for one customer is caught so the loop moves on to the others.
                        await SendEmailToCustomer(c, request, isFirst).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }

                    // isFirst is cleared even when the first send failed, so at most one send
                    // carries the Cc.
                    if (isFirst) isFirst = false;

                    // The pause follows only found customers, so three found customers take about
                    // three seconds.
                    await Task.Delay(1_000).ConfigureAwait(false); // Delay before we send next email
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Helper function to send an email to a customer
    /// </summary>
    /// <param name="customer"></param>
    /// <param name="request"></param>
    /// <param name="isFirst"></param>
    private static Task SendEmailToCustomer(Customer customer, SendEmailBroadcastRequest request, bool isFirst)
    {
        var emailModel = new SendEmailRequest
        {
            From = "support@sellerapp.example",
            To = customer.EmailAddress,
            Cc = isFirst ? "support@sellerapp.example" : null,
            Subject = request.Subject,
            IsHtml = request.IsHtml,
        };

        // Below are simple html code needed to rid of email formatting issues
        var sb = new StringBuilder();
        sb.Append("<html><body><table width='500px' align='center' border='0' bordercolor='blue'><tr><td>");
        sb.Append("<div style='text-align:center;' >");
        sb.Append(
            "<img src='https://assets.sellerapp.example/logo.svg' /><p/><hr/>");
        sb.Append("</div>");
        sb.Append("<div style='padding:20px;'>");
        // The customer's first name goes into the greeting, and MessageBody is placed as-is
        // between the greeting and the fixed footer.
        sb.Append($"Hello <strong> {customer.FirstName} </strong>,<p/><p/>");
        sb.Append(request.MessageBody);
        sb.Append("<p/><p/>Don't forget to like us on facebook and follow us on Twitter<p/><p/>");
        sb.Append("<p/><p/>-DordaNix Support Team<p/>");
        sb.Append("<a href='https://www.sellerapp.example'>DordaNix Website</a><p/>");
        sb.Append("<a href='https://www.facebook.com/sellerapp/'>Facebook</a><p/>");
        sb.Append("<a href='https://twitter.com/sellerapp'>Twitter</a><p/><p/>");
        sb.Append(
            "PS: <strong>To avoid the possibility of not receiving emails from us, please add our domain sellerapp.example to your contact list</strong>.<p/>");
        sb.Append("</div>");
        sb.Append("</td></tr></table></body></html>");
        emailModel.MessageBody = sb.ToString();

        // The task from UtilsType.SendEmail is returned without being awaited here, so the
        // caller's await decides when a failure surfaces.
        return UtilsType.SendEmail(emailModel, true);
    }

    /// <summary>
    /// This adds no checks of its own and throws only if userError was already set, so an empty
    /// CustomerIds list passes and sends nothing.
    /// </summary>
    private void ValidateRequest()
    {
        if (userError != null) throw new Exception(localizer["Validation failed"]);
    }
}
