namespace DordaNix.Library.DataAccess.Models.Shared
{
    public class Location
    {
        public List<Location> ContainsLocations { get; set; } = new();
        public string Description { get; set; }
        public string Name { get; set; }
        public string RegionName { get; set; }
    }
}
