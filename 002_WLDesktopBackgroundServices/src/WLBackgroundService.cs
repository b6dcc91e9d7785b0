/*
 * Runs as a hosted background service: it builds a WLBackgroundServiceImpl from the injected
 * service provider and database manager, awaits StartAllTasks, then logs a heartbeat each minute
 * until the host asks it to stop. Cancellation ends it quietly, any other exception is logged and
 * ends the process with exit code 1, and StopAllTasks is called on the way out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WLDesktopBackgroundServices;

public class WLBackgroundService : BackgroundService
{
    private readonly IServiceProvider serviceProvider;
    private readonly IDbManager db;
    private readonly ILogger logger;

    public WLBackgroundService(IServiceProvider serviceProvider, IDbManager dbManager, ILoggerFactory loggerfactory)
    {
        this.serviceProvider = serviceProvider;
        db = dbManager;
        logger = loggerfactory.CreateLogger<WLBackgroundService>();
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        WLBackgroundServiceImpl svcImpl = null;
        try
        {
            logger.LogInformation("Service is starting, {currentTime}", DateTime.Now.ToString("O"));
            svcImpl = new WLBackgroundServiceImpl(serviceProvider, db);
            await svcImpl.StartAllTasks().ConfigureAwait(false);

            while (!stoppingToken.IsCancellationRequested)
            {
                logger.LogInformation("Service is running, {currentTime}", DateTime.Now.ToString("O"));
                // On stop the delay throws TaskCanceledException instead of finishing the minute,
                // so shutdown is not held up by the wait.
                await Task.Delay(TimeSpan.FromMinutes(1.0), stoppingToken).ConfigureAwait(false);
            }
        }
        catch (TaskCanceledException)
        {
            //to avoid  "Error while stopping the service"
            return;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{Message}", ex.Message);
            // Environment.Exit called inside a catch block skips the finally block, so
            // StopAllTasks is not invoked on this path.
            Environment.Exit(1);
        }
        finally
        {
            // The stop task is not awaited, so the method returns without waiting for the tasks to
            // finish.
            svcImpl?.StopAllTasks().ContinueWith((t) =>
            {
            });
        }
    }
}
