namespace DordaNix.Library.DataAccess.Models
{
    public class UserFolder
    {
        public bool IsRuleBased { get; set; }
    }
}
