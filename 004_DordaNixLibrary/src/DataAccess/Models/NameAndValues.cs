namespace DordaNix.Library.DataAccess.Models
{
    public class NameAndValues
    {
        public string Name { get; set; }
        public List<string> Values { get; set; } = new List<string>();
    }
}
