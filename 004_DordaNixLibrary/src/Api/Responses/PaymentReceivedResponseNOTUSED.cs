/*
 * Records one payment against a CustomerId and a PaymentId, with most other fields given
 * underscore-separated names such as Payment_gross and Txn_id. The amounts and the payment date
 * are nullable, so a missing value stays null rather than becoming zero or DateTime.MinValue. The
 * two long ids, by contrast, default to 0. Payer, address and transaction details are kept as
 * plain strings with no parsing.
 */
using System;

namespace DordaNix.Library.Api.Responses
{
    public class PaymentReceivedResponseNOTUSED
    {
        public long CustomerId { get; set; }
        public DateTime? Payment_date { get; set; }
        public string Payment_status { get; set; }
        public string Payment_type { get; set; }
        public decimal? Payment_gross { get; set; }
        public decimal? Tax { get; set; }
        public decimal? Payment_fee { get; set; }
        public decimal? Mc_gross { get; set; }
        public decimal? Mc_fee { get; set; }
        public string Mc_currency { get; set; }
        public string First_name { get; set; }
        public string Last_name { get; set; }
        public string Payer_email { get; set; }
        public string Payer_id { get; set; }
        public string Address_name { get; set; }
        public string Address_street { get; set; }
        public string Address_city { get; set; }
        public string Address_state { get; set; }
        public string Address_zip { get; set; }
        public string Address_country_code { get; set; }
        public string Address_country { get; set; }
        public string Txn_id { get; set; }
        public string Txn_type { get; set; }
        public string Ipn_track_id { get; set; }
        public string Verify_sign { get; set; }
        public string item_number { get; set; }
        public long PaymentId { get; set; }
    }
}
