/*
 * Holds one Etsy category record as flat properties, with parent and child links kept as ids and
 * strings rather than object references.
 */
namespace DordaNix.Library.DataAccess.Models;

public class EtsyCategory : BaseModel
{
    public int level { get; set; }
    public string? name { get; set; }
    public string? description { get; set; }
    public string? parent { get; set; }
    public int? parent_id { get; set; }
    public string? path { get; set; }
    public int category_id { get; set; }
    public string? children_ids { get; set; }
    public string? full_path_taxonomy_ids { get; set; }
}
