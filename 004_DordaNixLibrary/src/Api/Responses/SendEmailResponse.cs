/*
 * Declares no members, so an instance carries no data at all.
 */
namespace DordaNix.Library.Api.Responses
{
    public class SendEmailResponse
    {
    }
}
