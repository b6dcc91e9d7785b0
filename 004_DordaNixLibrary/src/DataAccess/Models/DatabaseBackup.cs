namespace DordaNix.Library.DataAccess.Models
{
    public class DatabaseBackup
    {
        public int BackupFrequencyInDays { get; set; }
        public string BackupDirectory { get; set; }
    }
}
