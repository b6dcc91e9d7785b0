namespace DordaNix.Library.DataAccess
{
    public class NameAndValue
    {
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }
}
