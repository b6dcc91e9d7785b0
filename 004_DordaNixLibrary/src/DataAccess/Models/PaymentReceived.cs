namespace DordaNix.Library.DataAccess.Models
{
    public class PaymentReceived : BaseModel
    {
        public string First_name { get; set; }
        public string Ipn_track_id { get; set; }
        public bool IsDesktop { get; set; }
        public string item_number { get; set; }
        public string Last_name { get; set; }
        public string Mc_currency { get; set; }
        public decimal Mc_fee { get; set; }
        public decimal Mc_gross { get; set; }
        public string Payer_Business_Name { get; set; }
        public string Payer_email { get; set; }
        public string Payer_id { get; set; }
        public string Payer_Status { get; set; }
        public DateTime Payment_date { get; set; }
        public decimal Payment_fee { get; set; }
        public decimal Payment_gross { get; set; }
        public string Payment_status { get; set; }
        public string Payment_type { get; set; }
        public long PaymentId { get; set; }
        public string Protection_Eligibility { get; set; }
        public string Residence_Country { get; set; }
        public decimal Tax { get; set; }
        public string Transaction_Subject { get; set; }
        public string Txn_id { get; set; }
        public string Txn_type { get; set; }
        public string Verify_sign { get; set; }
        public string InvoicePdf { get; set; }
    }
}
