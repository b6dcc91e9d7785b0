using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class CustomFieldGroupRequest
    {
        public string CFGroupName { get; set; }
        public List<CustomFieldData> CustomFields { get; set; }
    }
}
