using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.DataAccess.Models
{
    public class StorageLocation : BaseModel
    {
        public string Country { get; set; }
        public string Location { get; set; }
        public long LocationId { get; set; }
        public string LocationName { get; set; }
        public string PostalCode { get; set; }
    }
}
