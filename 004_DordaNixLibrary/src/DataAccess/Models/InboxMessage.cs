using System;

namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// Unlike the other dated records, DateCreated has no default here and stays at DateTime's
    /// minimum value unless it is set.
    /// </summary>
    public class InboxMessage: BaseModel
    {

        /// <summary>
        /// The date of the Message, the actual transaction time.
        /// </summary>
        public DateTime DateCreated { get; set; }

        public string? SenderCustomerId { get; set; }

        public string? Title { get; set; }

        public string? Message { get; set; }
    }
}
