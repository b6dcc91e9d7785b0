/*
 * Holds one client computer session with its computer name and its login, logout and last ping
 * times, plus a flag marking whether that client acts as queue processor.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ClientComputerSession : BaseModel
    {
        #region Properties
        public string? SessionId { get; set; }
        public string? ComputerName { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime? LastLoginAt { get; set; }
        public DateTime? LastLogoutAt { get; set; }
        public DateTime? LastPingAt { get; set; }
        public bool IsQueueProcessor { get; set; }
        #endregion Properties
    }
}
