namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// Property names keep the lower-case, underscored field names of the payment notification, so
    /// matching by name must see them unchanged. Most values stay as text, and only a few are
    /// parsed into numbers.
    /// </summary>
    public class IpnMessage : BaseModel
    {
        public string? txn_type { get; set; }
        public short? option_selection1 { get; set; }
        public string? transaction_subject { get; set; }
        public string? payment_date { get; set; }
        public string? subscr_id { get; set; }
        public string? subscr_date { get; set; }
        public string? period1 { get; set; }
        public string? period3 { get; set; }
        /// <summary>
        /// Amounts are floats, so values in cents may not be held exactly.
        /// </summary>
        public float? amount1 { get; set; }
        public float? amount3 { get; set; }
        public float? Mc_Amount1 { get; set; }
        public float? Mc_Amount3 { get; set; }
	    public string? last_name { get; set; }
	    public string? residence_country { get; set; }
	    public string? item_name { get; set; }
	    public string? payment_gross { get; set; }
	    public string? mc_currency { get; set; }
	    public string? payment_type { get; set; }
	    public string? protection_eligibility { get; set; }
	    public string? verify_sign { get; set; }
	    public string? reattempt { get; set; }
	    public string? payer_status { get; set; }
	    public string? payer_email { get; set; }
	    public string? txn_id { get; set; }
	    public string? receiver_email { get; set; }
	    public string? first_name { get; set; }
	    public string? payer_id { get; set; }
	    public string? receiver_id { get; set; }
	    public string? item_number { get; set; }
	    public string? payer_business_name { get; set; }
	    public string? payment_status { get; set; }
	    public string? payment_fee { get; set; }
	    public string? mc_fee { get; set; }
	    public string? btn_id { get; set; }
	    public string? mc_gross { get; set; }
	    string? _custom;
        /// <summary>
        /// The getter never returns null or blank: an empty or whitespace value reads back as "0",
        /// so "0" cannot be told apart from a value that was never supplied.
        /// </summary>
        public string custom
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_custom))
                {
                    return "0";
                }
                else return _custom;
            }
            set { _custom = value; }
        }
	    public string? charset { get; set; }
	    public string? notify_version { get; set; }
	    public string? ipn_track_id { get; set; }

        /// <summary>
        /// This value is separate from the base id and does not change it.
        /// </summary>
        public long IpnMessageId { get; set; }

        public string? tax { get; set; }

        public string? address_name { get; set; }

        public string? address_street { get; set; }

        public string? address_city { get; set; }

        public string? address_state { get; set; }

        public string? address_zip { get; set; }

        public string? address_country_code { get; set; }

        public string? address_country { get; set; }
    }
}
