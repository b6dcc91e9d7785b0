namespace DordaNix.Library.Api.Requests
{
    public class AddTransactionsToFolderRequest
    {
        public bool AllSelected { get; set; }
        public long FolderId { get; set; }
        public List<string> OrderLineItemIds { get; set; }
        public string Query { get; set; }
    }
}
