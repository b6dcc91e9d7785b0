using System.Diagnostics;

namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// The memory use of the current process, taken when the snapshot is made.
    /// </summary>
    public class MemorySnapshot : BaseModel
    {
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public string ComputerName { get; set; } = Environment.MachineName;
        public string ProcessName { get; set; }
        public long WorkingSetBytes { get; set; }
        public long PrivateMemoryBytes { get; set; }
        public long ManagedHeapBytes { get; set; }

        public MemorySnapshot()
        {
            using var process = Process.GetCurrentProcess();
            ProcessName = process.ProcessName;
            WorkingSetBytes = process.WorkingSet64;
            PrivateMemoryBytes = process.PrivateMemorySize64;
            ManagedHeapBytes = GC.GetTotalMemory(false);
        }
    }
}
