/*
 * Holds three short version parts, major, minor and build, each starting at zero.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class WLVersionInfo
    {
        public short MajorVersion { get; set; }
        public short MinorVersion { get; set; }
        public short BuildVersion { get; set; }
    }
}
