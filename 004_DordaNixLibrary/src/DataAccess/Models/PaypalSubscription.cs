namespace DordaNix.Library.DataAccess.Models
{
    public class PaypalSubscription : BaseModel
    {
        public decimal Amount1 { get; set; }
        public decimal Amount3 { get; set; }
        public string? Btn_Id { get; set; }
        public DateTime? DateCancelled { get; set; }
        public DateTime DateOfSubscription { get; set; }
        public bool IsDesktop { get; set; }
        public string? Ipn_Track_Id { get; set; }
        public string Item_Number { get; set; }
        public string? First_Name { get; set; }
        public string? Last_Name { get; set; }
        public decimal Mc_Amount1 { get; set; }
        public decimal Mc_Amount3 { get; set; }
        public string? Mc_Currency { get; set; }
        public string? Notify_Version { get; set; }
        public short? Option_Selection { get; set; }
        public string? Payer_Business_Name { get; set; }
        public string? Payer_Email { get; set; }
        public string? Payer_Id { get; set; }
        public string? Payer_Status { get; set; }
        public string? Period1 { get; set; }
        public string? Period3 { get; set; }
        public string? Reattempt { get; set; }
        public string? Residence_Country { get; set; }
        public string Status { get; set; }
        public string? Subscr_Date { get; set; }
        public string? Subscr_Id { get; set; }
        public string? Txn_Type { get; set; }
        public string? Verify_Sign { get; set; }
    }
}
