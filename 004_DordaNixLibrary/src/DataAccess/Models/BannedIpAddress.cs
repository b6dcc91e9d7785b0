/*
 * Data record pairing a client IP address string with the date it was banned.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class BannedIpAddress : BaseModel
    {
        public string ClientIPAddr { get; set; }
        public DateTime DateBanned { get; set; }
    }
}
