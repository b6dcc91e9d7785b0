using System.Reflection;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.Types;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using WLDesktopBackgroundServices;
using WLWebApp.Resources;

namespace WLDesktop.Tests;

/// <summary>
/// The services 002's Program registers (its RegisterFunctions, ListingManager, Api, localizer and
/// MongoDbManager as IDbManager), on a fresh database of the MongoDB stand-in; messages go to their
/// job through 002's own WLBackgroundServiceImpl.ProcessMessage.
/// </summary>
public sealed class JobsHost
{
    public MongoDbManager Db { get; }
    public IServiceProvider Services { get; }
    public string CustomerId { get; } = Random.Shared.Next(10_000_000, 99_999_999).ToString();

    public JobsHost()
    {
        Db = MongoStandIn.CreateManager(out _);
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["IsDesktop"] = "true", ["StorageConnectionString"] = Azurite.ConnectionString }).Build());
        services.AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
        services.AddSingleton<ListingManager>();
        services.AddSingleton<Api>();
        var library = Assembly.GetAssembly(typeof(IWLQueueTriggeredAzureFunction))!;
        foreach (var type in library.GetTypes().Where(t => !t.IsAbstract && (typeof(IWLQueueTriggeredAzureFunction).IsAssignableFrom(t) || typeof(IWLTimerTriggeredAzureFunction).IsAssignableFrom(t))))
        {
            services.AddTransient(type);
        }
        services.AddSingleton<IStringLocalizer<LocalizedMessages>>(MongoStandIn.Localizer);
        services.AddSingleton(Db);
        services.AddSingleton<IDbManager>(sp => sp.GetRequiredService<MongoDbManager>());
        Services = services.BuildServiceProvider();
    }

    /// <summary>The desktop context 002 hands its timer jobs, for this host's customer (CreateFor keeps the first one per process).</summary>
    public DesktopContext Context => (DesktopContext)Activator.CreateInstance(typeof(DesktopContext), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { CustomerId, true }, null)!;

    /// <summary>Serves the bytes once over local HTTP (the jobs read uploaded files by URL) and returns the URL.</summary>
    public static string ServeOnce(string fileName, string content) => ServeOnce(fileName, System.Text.Encoding.UTF8.GetBytes(content));
    public static string ServeOnce(string fileName, byte[] bytes)
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new System.Net.HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
            listener.Stop();
        });
        return $"http://127.0.0.1:{port}/{fileName}";
    }

    public T Job<T>() where T : notnull => Services.GetRequiredService<T>();

    public QueueMessage Message(MessageTypeEnum type) =>
        new(CustomerId, $"{RunTimeEnvironmentEnum.Production}", type) { IsSavedInDb = true };

    /// <summary>
    /// Saves the message, lets 002 dispatch it and waits for the job; while the job leaves it queued (requeued
    /// for a retry), dispatches it again as 002's later passes do. Returns the stored copy.
    /// </summary>
    public async Task<QueueMessage> RunThroughService(QueueMessage message)
    {
        await Db.SaveAndSendMessage(message);
        WLBackgroundServiceImpl.CustomerId = CustomerId;
        var impl = new WLBackgroundServiceImpl(Services, Db);
        var processMessage = typeof(WLBackgroundServiceImpl).GetMethod("ProcessMessage", BindingFlags.Instance | BindingFlags.NonPublic)!;
        for (var run = 0; run < 10 && message.Status == $"{ProcessingStatusEnum.Queued}"; run++)
        {
            var job = await (Task<Task?>)processMessage.Invoke(impl, new object[] { message })!;
            if (job != null)
            {
                await job;
            }
            message = await Db.GetMessageById(CustomerId, message.id);
        }
        return message;
    }
}
