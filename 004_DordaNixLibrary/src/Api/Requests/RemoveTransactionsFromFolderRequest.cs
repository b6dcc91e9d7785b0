namespace DordaNix.Library.Api.Requests
{
    public class RemoveTransactionsFromFolderRequest
    {
        public bool AllSelected { get; set; }
        public long FolderId { get; set; }
        public List<string> OrderLineItemIds { get; set; }
        public string Query { get; set; }
    }
}
