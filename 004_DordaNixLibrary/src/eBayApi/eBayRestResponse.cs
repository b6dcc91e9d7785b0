namespace DordaNix.Library.eBayApi
{
    public class eBayRestResponse<T>
    {
        public string ApiUrl { get; set; }
        public T ResponseData { get; set; }
        public string Error { get; set; }
    }
}
