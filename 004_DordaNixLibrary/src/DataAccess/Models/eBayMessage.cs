/*
 * Holds one message with its sender, recipient, text and related item details. Text members are
 * annotated string?, so null is an expected value, and the dates and FolderId are nullable.
 * Flagged, Read, ResponseEnabled, Replied and HighPriority are plain bool and start as false.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using System;

namespace DordaNix.Library.DataAccess.Models
{
	public class eBayMessage : BaseModel
	{
		public string? MessageId { get; set; }

		public string? Sender { get; set; }

		public string? RecipientUserId { get; set; }

		public string? Subject { get; set; }

		public string? Content { get; set; }

		public bool Flagged { get; set; }

		public bool Read { get; set; }

		public DateTime? ReceiveDate { get; set; }

		public DateTime? ExpirationDate { get; set; }

		public bool ResponseEnabled { get; set; }

		public long? FolderId { get; set; }

		public bool Replied { get; set; }

		public bool HighPriority { get; set; }

		public string? ItemId { get; set; }

		public string? ItemTitle { get; set; }

		public DateTime? ItemEndTime { get; set; }

		public string? ListingStatus { get; set; }

		public string? MessageText { get; set; }

		public string? SiteId { get; set; }
	}
}
