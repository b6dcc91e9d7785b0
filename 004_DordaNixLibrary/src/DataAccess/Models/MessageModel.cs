namespace DordaNix.Library.DataAccess.Models
{
    public class MessageModel : BaseModel
    {
        public string Category { get; set; }
        public string EmailAddress { get; set; }
        public string Message { get; set; }
        public DateTime MessageDate { get; set; }
        public string Subject { get; set; }
    }
}
