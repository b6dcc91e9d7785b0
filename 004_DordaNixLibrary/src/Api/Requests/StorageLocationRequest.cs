using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.Requests
{
    public class StorageLocationRequest
    {
        public string Country { get; set; }
        public string Location { get; set; }
        public long LocationID { get; set; }
        public string LocationName { get; set; }
        public string PostalCode { get; set; }
    }
}
