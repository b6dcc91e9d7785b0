namespace DordaNix.Library.DataAccess.Models
{
    public class PaypalSubscription : BaseModel
    {
        public decimal Amount3 { get; set; }
        public DateTime DateCancelled { get; set; }
        public DateTime DateOfSubscription { get; set; }
        public bool IsDesktop { get; set; }
        public string Item_Number { get; set; }
        public string Status { get; set; }
        public string Subscr_Id { get; set; }
        public string Period3 { get; set; }
    }
}
