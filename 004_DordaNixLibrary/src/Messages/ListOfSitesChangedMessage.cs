/*
 * Two settable strings with no constructor, so both start null until assigned.
 */
namespace DordaNix.Library.Messages;

public class ListOfSitesChangedMessage
{
    public string SiteAdded { get; set; }

    public string SiteDeleted { get; set; }
}
