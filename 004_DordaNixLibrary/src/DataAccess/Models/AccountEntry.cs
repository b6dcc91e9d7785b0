/*
 * Plain data models for a ledger entry and its discount breakdown, extending BaseModel with no
 * behaviour of their own. String properties given an empty-string initializer are never null on a
 * new instance, while TransactionId, OrderLineItemId, Description, OrderId and Title start as
 * null.
 */
using System;
using System.Collections.Generic;

namespace DordaNix.Library.DataAccess.Models
{
    public class AccountEntry : BaseModel
    {
        public DateTime Date { get; set; }

        public string EntryType { get; set; } = string.Empty;

        public string TransactionId { get; set; }

        public string OrderLineItemId { get; set; }

        public string ItemId { get; set; } = string.Empty;

        public string RefNumber { get; set; } = string.Empty;

        public string Memo { get; set; } = string.Empty;

        /// <summary>
        /// The amounts and flags are nullable so that an unset value stays distinct from zero or
        /// false.
        /// </summary>
        public decimal? GrossDetailAmount { get; set; }

        public decimal? NetDetailAmount { get; set; }

        public decimal? VATPercent { get; set; }

        public decimal? Balance { get; set; }

        public decimal? ConversionRate { get; set; }

        public string Description { get; set; }

        public bool? ReceivedTopRatedDiscount { get; set; }

        public bool? Processed { get; set; }

        public bool Netted { get; set; }

        public string OrderId { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Starts null rather than as an empty list, so check it before iterating.
        /// </summary>
        public List<DiscountType> DiscountDetail { get; set; }
    }

    public class DiscountType
    {
        public string DiscountType1 { get; set; } = string.Empty;

        public decimal Amount { get; set; }
    }
}
