/*
 * Action names for member messages; RESPOND here differs from ListingAction.RESPOND's text.
 */
namespace SharedUserInterface.Models
{
    public static class MemberMessageAction
    {
        public const string RESPOND = "Respond";
    }
}
