using DordaNix.Library.Types;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class ViewRequest
    {
        public List<ViewColumnRequest> Columns { get; set; } = new();
        public int? NumOfFrozenColumns { get; set; }
        public string ViewName { get; set; }
        public ViewTypeEnum ViewType { get; set; }
    }
}
