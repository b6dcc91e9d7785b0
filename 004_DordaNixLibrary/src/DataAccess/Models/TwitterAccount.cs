namespace DordaNix.Library.DataAccess.Models
{
    public class TwitterAccount : BaseModel
    {
        public string AccountName { get; set; }
    }
}
