/*
 * Holds a site id, a group id and a group name, all as strings.
 */
namespace DordaNix.Library.Api.Responses
{
    public class ThemeResponse
    {
        public string SiteID { get; set; }
        public string GroupID { get; set; }
        public string GroupName { get; set; }
    }
}
