using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.Responses
{
    public class ViewResponse
    {
        public List<ColumnProperty> Columns { get; set; } = new List<ColumnProperty>();
        public bool IsSystem { get; set; }
        public string ViewName { get; set; }
    }
}
