namespace DordaNix.Library.Api.Responses
{
    public class ViewTypeResponse
    {
        public List<string> AvailableViewTypes { get; set; }
    }
}
