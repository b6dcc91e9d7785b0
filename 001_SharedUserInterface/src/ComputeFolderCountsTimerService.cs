/*
 * Raises JobExecuted on a repeating System.Timers.Timer, and each event carries the folder type
 * last passed to StartExecuting. Pause and Continue only flip a flag that every tick checks. The
 * timer keeps running while paused, and ticks that fire during a pause are dropped rather than
 * queued.
 */
using Microsoft.Extensions.Logging;

using DordaNix.Library.Types;

namespace SharedUserInterface;

public class ComputeFolderCountsTimerService : IDisposable
{
    private readonly ILogger<ComputeFolderCountsTimerService> _logger;
    private FolderTypeEnum? folderType;
    private System.Timers.Timer _timer;
    private bool isPaused;

    public ComputeFolderCountsTimerService(ILogger<ComputeFolderCountsTimerService> logger)
    {
        _logger = logger;
    }

    public event EventHandler<JobExecutedEventArgs> JobExecuted;

    public void StartExecuting(FolderTypeEnum? folderType, TimeSpan interval)
    {
        // The previous timer is disposed before it is replaced, so a repeated call leaves only one
        // timer raising the event.
        _timer?.Dispose();

        this.folderType = folderType;

        _timer = new System.Timers.Timer
        {
            Interval = interval.TotalMilliseconds
        };

        _timer.Elapsed += RunTask;
        _timer.AutoReset = true;
        _timer.Enabled = true;
    }

    public void Pause()
    {
        isPaused = true;
    }

    public void Continue()
    {
        isPaused = false;
    }

    /// <summary>
    /// With no SynchronizingObject set, this runs on a thread-pool thread, so JobExecuted handlers
    /// run off the caller's thread.
    /// </summary>
    private void RunTask(Object sender, System.Timers.ElapsedEventArgs e)
    {
        if (isPaused)
        {
            return;
        }

        var args = new JobExecutedEventArgs
        {
            FolderType = folderType,
        };

        JobExecuted?.Invoke(this, args);
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }
}
