using System;

namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// Keeps one member message with its sender, recipient and status as plain text.
    /// </summary>
    public class MemberMessage: BaseModel
    {

        // ID of the eBay item for which the member message was sent.
        // Note: This field is only returned for member messages about eBay listings.
        public string? eBayItemId { get; set; }

        // The eBay user ID of the member message sender.
        public string? SenderUserId { get; set; }

        // email of the member message sender
        public string? SenderEmail { get; set; }

        public string? RecipientUserId { get; set; }

        // Subject of member message
        public string? Subject { get; set; }

        // Body of member message.
        public string? Body { get; set; }

        // unique ID for the message
        public string? MessageId { get; set; }

        public string? MessageStatus { get; set; }

        /// <summary>
        /// Has no default, so it stays at DateTime's minimum value unless it is set.
        /// </summary>
        public DateTime CreationDate { get; set; }
    }
}
