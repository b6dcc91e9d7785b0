/*
 * Wraps one MongoDB database for the library. Windows-only helpers find, reconfigure and check the
 * local MongoDB service, and static methods back the database up and restore it by launching the
 * mongodump and mongorestore tools. Instance methods search, count, insert and save model
 * collections. The constructor must run first, because it fills the static connectionString,
 * DatabaseName and mongoDb that the static methods and GetCollection read, and each new instance
 * overwrites them for every other. The search, distinct, count, create and save methods take
 * AcquireLock on the collection, release it in a finally block, and then log the elapsed time and
 * the caller tree. Reads and saves turn errors into empty, zero or false results, while inserts
 * log the error and rethrow it.
 */
using System.Text.Json;
using System.Runtime.Versioning;
using DordaNix.Library.eBayApi;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using WLWebApp.Resources;
using Microsoft.Extensions.Localization;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Diagnostics;
using System.ServiceProcess;
using System.Management;
using Microsoft.Extensions.Logging;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager : IDbManager
{
    /// <summary>
    /// Set by every constructor call to the name as the server spells it, and read by the static
    /// backup, restore and dump-naming code.
    /// </summary>
    public static string DatabaseName { get; private set; }
    public static string UserName { get; private set; }
    public static string Password { get; private set; }

    public static string GetConnectionString()
    {
        return connectionString;
    }

    [SupportedOSPlatform("windows")]
    public static bool IsMongoSvcInstalled()
    {
        bool mongoInstalled = false;
        // Constructing the object only names the service; the lookup happens in Get, which throws
        // when no such service exists, so any exception leaves the result false.
        using (var service = new ManagementObject("Win32_Service.Name='MongoDB'"))
        {
            try
            {
                service.Get(); // hence wrapping this in a try/catch block
                mongoInstalled = true;
            }
            catch { }
        }
        return mongoInstalled;
    }

    [SupportedOSPlatform("windows")]
    internal static string GetMongoDbCfgPath()
    {
        string cfgPath = null;
        using (var service = new ManagementObject("Win32_Service.Name='MongoDB'"))
        {
            // Unlike IsMongoSvcInstalled, nothing is caught here, so a missing service surfaces to
            // the caller as an exception.
            service.Get();
            if (service["PathName"] != null)
            {
                // Example: a PathName of "C:\m\mongod.exe" --config "C:\m\mongod.cfg" --service
                // loses " --service", everything up to and including " --config " is cut, and the
                // surrounding quotes are trimmed, leaving C:\m\mongod.cfg.
                var pathName = service["PathName"].ToString().Replace(" --service", "");
                var configOptionName = " --config ";
                var idx = pathName.IndexOf(configOptionName);
                cfgPath = (pathName[(idx + configOptionName.Length)..]).Trim('"');
            }
        }
        return cfgPath;
    }

    [SupportedOSPlatform("windows")]
    internal static void UpdateMongoCfgIpAddress()
    {
        // A null path (no PathName on the service) or a blank path leaves the file untouched.
        var mongoCfgPath = GetMongoDbCfgPath();
        if (string.IsNullOrWhiteSpace(mongoCfgPath))
            return;

        var lines = File.ReadAllLines(mongoCfgPath);
        // Only the first line holding the loopback bindIp is rewritten, because the loop breaks
        // after one replacement.
        for (var idx = 0; idx < lines.Length; idx++)
        {
            var line = lines[idx];
            if (line.Contains("bindIp: 127.0.0.1"))
            {
                lines[idx] = line.Replace("bindIp: 127.0.0.1", "bindIp: ::,0.0.0.0"); /* ensure its listening on IP4 and IP6 addresses */
                break;
            }
        }

        // The security block is appended at the end of the file when the file has none. It turns on
        // authorization, which the credentials used elsewhere in this class depend on.
        var updatedLines = new List<string>(lines);
        // Only an unindented "security:" line counts, and any such line blocks the append even if
        // it has no authorization setting. The file is rewritten in every case, including when
        // nothing changed.
        if (!lines.Any(l => l.StartsWith("security:")))
        {
            updatedLines.Add("security:");
            updatedLines.Add("  authorization: enabled");
        }
        File.WriteAllLines(mongoCfgPath, updatedLines);
    }

    [SupportedOSPlatform("windows")]
    public static bool IsMongoDbServiceRunning()
    {
        UtilsType.ShowInfoMessage("Checking if database service is running");
        // The status must be exactly Running, so a service that is still starting or is paused
        // reports false.
        var service = new ServiceController(serviceName);
        UtilsType.ShowInfoMessage($"Database service status: '{service.Status}'");
        return service.Status == ServiceControllerStatus.Running;
    }

    /// <summary>
    /// Returns a code with a text: -96 when the server is not this computer, -97 when a backup is
    /// already under way, -99 when the dump tool is not found, -1 when no process started, and
    /// otherwise the tool's exit code with the output path.
    /// </summary>
    public static async Task<(int, string)> BackupDatabase(string backupDirectory, string customerId)
    {
        var mongoUrlBuilder = new MongoUrlBuilder(connectionString);
        var host = mongoUrlBuilder.Server.Host;
        var port = mongoUrlBuilder.Server.Port;
        // The host check runs before any directory or lock file is created, so a remote setup
        // leaves nothing on disk.
        if (!UtilsType.IsLocalComputer(host))
            return (-96, "Backup can only be done on the Database Server Computer");

        if (!Directory.Exists(backupDirectory))
            Directory.CreateDirectory(backupDirectory);

        // The lock file marks a running backup in the backup folder. A second call sees it and
        // returns -97, and the finally block below deletes it again on every path after creation,
        // including the -99 return.
        var backupLockFileName = Path.Combine(backupDirectory, "backup.lock");
        if (File.Exists(backupLockFileName))
            return (-97, "Backup is currently in progress.");

        var fsLock = File.Create(backupLockFileName);
        try
        {
            // Parts are not zero padded, so a time of 9:05:03 ends the name in 9_5_3.
            var dateTimePart = $"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}_{DateTime.Now.Hour}_{DateTime.Now.Minute}_{DateTime.Now.Second}";
            var backupFileName = Path.Combine(backupDirectory, $"{customerId}_{DatabaseName}_{dateTimePart}");
            // The first tool location is tried first and the second only when the first has no
            // executable.
            var mongoDumpExePath = "C:\\MongoDb\\bin\\mongodump.exe";
            if (!File.Exists(mongoDumpExePath))
            {
                mongoDumpExePath = "C:\\Program Files\\MongoDB\\Tools\\100\\bin\\mongodump.exe";
                if (!File.Exists(mongoDumpExePath))
                    return (-99, "Mongo Db Tools not installed on this computer.");
            }

            // ArgumentList quotes each entry as needed, so folder names with spaces reach the tool
            // as single arguments.
            var startInfo = new ProcessStartInfo
            {
                FileName = mongoDumpExePath,
                ArgumentList = { $"--host={host}", $"--port={port}", $"--db={DatabaseName}", $"--out={backupFileName}", $"--username={DefaultMongoDbUserName}", $"--password={DefaultMongoDbPassword}", "--authenticationDatabase=admin" },
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            var process = Process.Start(startInfo);

            // Process.Start can return null when no new process is started; the -1 code still
            // carries the intended output path.
            if (process == null)
                return (-1, backupFileName);

            // The lock file stays in place until the tool exits, so overlapping requests are
            // refused for the whole dump.
            await process.WaitForExitAsync().ConfigureAwait(false);
            return (process.ExitCode, backupFileName);
        }
        finally
        {
            fsLock.Close();
            File.Delete(backupLockFileName);
        }
    }

    public static async Task<(int, string)> RestoreDatabase()
    {
        var mongoUrlBuilder = new MongoUrlBuilder(connectionString);
        var host = mongoUrlBuilder.Server.Host;
        var port = mongoUrlBuilder.Server.Port;
        if (!UtilsType.IsLocalComputer(host))
            return (-96, "Database restore can only be done on the Database Server Computer");
        // An empty or blank folder choice ends the restore with -100 and an empty text before any
        // tool lookup.
        var restoreFromDirectory = UtilsType.GetDirectoryToRestoreDatabaseFrom(DatabaseName, host, port);
        if (string.IsNullOrWhiteSpace(restoreFromDirectory))
            return (-100, string.Empty);

        var mongoRestoreExePath = "C:\\MongoDb\\bin\\mongorestore.exe";
        if (!File.Exists(mongoRestoreExePath))
        {
            mongoRestoreExePath = "C:\\Program Files\\MongoDB\\Tools\\100\\bin\\mongorestore.exe";
            if (!File.Exists(mongoRestoreExePath))
                return (-99, "Mongo Db Tools not installed on this computer.");
        }

        // The --drop option makes the tool drop each collection before restoring it, so current
        // data in those collections is replaced by the dump.
        var startInfo = new ProcessStartInfo
        {
            FileName = mongoRestoreExePath,
            ArgumentList = { $"--host={host}", $"--port={port}", $"--username={DefaultMongoDbUserName}", $"--password={DefaultMongoDbPassword}", "--authenticationDatabase=admin", $"/db:{DatabaseName}", $"--dir={restoreFromDirectory}", "--drop", "--verbose" },
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        };
        var process = Process.Start(startInfo);
        if (process == null)
            return (-1, restoreFromDirectory);

        await process.WaitForExitAsync().ConfigureAwait(false);
        return (process.ExitCode, restoreFromDirectory);
    }

    public static string GetMongoVersionInfo()
    {
        var db = mongoDb;
        // buildInfo is an admin command but can run against any database, so the static mongoDb
        // handle set by the constructor is enough.
        var buildInfoCmd = new BsonDocument { { "buildInfo", 1 } };
        var buildInfo = db.RunCommand<BsonDocument>(new BsonDocumentCommand<BsonDocument>(buildInfoCmd));
        if (buildInfo["version"] != null)
            return buildInfo["version"].AsString;
        return string.Empty;
    }

    private readonly DordaNix.Library.eBayApi.SemaphoreLocker _storageLocationLocker = new DordaNix.Library.eBayApi.SemaphoreLocker();
    private readonly short DefaultLockTimeInMinutes = 15;

    private HashSet<string> messageIds = new HashSet<string>();

    /// <summary>
    /// The constructor writes shared static state, connectionString, DatabaseName and mongoDb, so
    /// the last instance created decides what every static method talks to. The credential set here
    /// replaces any credential in the connection string.
    /// </summary>
    public MongoDbManager(string connectionString, string databaseName, IStringLocalizer<LocalizedMessages> localizer, ApiCredentials apiCredentials, bool isDesktop, ILoggerFactory loggerFactory = null)
    {
        if (loggerFactory != null)
            _logger = loggerFactory.CreateLogger<MongoDbManager>();
        MongoDbManager.connectionString = connectionString;
        this.localizer = localizer;
        IsDesktop = isDesktop;
        DatabaseName = GetDatabaseName(connectionString, databaseName);

        var credentials = MongoCredential.CreateCredential("admin", DefaultMongoDbUserName, DefaultMongoDbPassword);
        var settings = MongoClientSettings.FromConnectionString(connectionString);
        settings.Credential = credentials;
        // The pool keeps 25 to 100 connections and opens at most 10 at once. Connecting and
        // waiting for a free pooled connection may each take up to five minutes before failing.
        settings.MinConnectionPoolSize = 25;
        settings.MaxConnectionPoolSize = 100;
        settings.ConnectTimeout = TimeSpan.FromMinutes(5);
        settings.MaxConnecting = 10;
        settings.WaitQueueTimeout = TimeSpan.FromMinutes(5);
        // With retryable reads and writes on, the driver retries a failed operation once on
        // transient network or primary-change errors.
        settings.RetryReads = true;
        settings.RetryWrites = true;

        mongoDb = new MongoClient(settings).GetDatabase(DatabaseName);

        helpers = new Helpers(this, localizer, apiCredentials);
        jsonSerializerOptions = new JsonSerializerOptions { WriteIndented = true, };
    }

    /// <summary>
    /// Lists the server's databases and returns the first name that matches ignoring case, so a
    /// request for "shop" resolves to an existing "Shop" instead of a second database. With no
    /// match, the given name is returned unchanged.
    /// </summary>
    private static string GetDatabaseName(string connectionString, string databaseName)
    {
        var credentials = MongoCredential.CreateCredential("admin", DefaultMongoDbUserName, DefaultMongoDbPassword);
        var clientSettings = MongoClientSettings.FromConnectionString(connectionString);
        clientSettings.Credential = credentials;
        var mongoClient = new MongoClient(clientSettings);
        foreach (var stringDbName in mongoClient.ListDatabaseNames().ToList())
        {
            if (stringDbName.Equals(databaseName, StringComparison.OrdinalIgnoreCase))
            {
                databaseName = stringDbName;
                break;
            }
        }
        return databaseName;
    }

    public static bool CreateAdminUser()
    {
        try
        {
            // Grants the root role in the admin database to the default user, which is what the
            // constructor, backup and restore log in with.
            var cmd = new BsonDocument
                {
                    { "createUser", DefaultMongoDbUserName },
                    { "pwd", DefaultMongoDbPassword },
                    { "roles", new BsonArray { new BsonDocument { { "role", "root" }, { "db", "admin" } } } }
                };

            var client = new MongoClient(); // listens on mongodb://localhost:27017
            var mongoDatabase = client.GetDatabase("admin");
            _ = mongoDatabase.RunCommand<BsonDocument>(cmd);

            return true; // means it ran ok (BTW if mongoDb is not running we get an exception)
        }
        catch (MongoCommandException)
        {
            return true; // i.e. the user is already setup i.e. root.admin.admin already exist.
        }
    }
    /// <summary>
    /// The collection name is the enum member's name as text, so renaming a member points it at a
    /// different collection.
    /// </summary>
    public static IMongoCollection<T> GetCollection<T>(MongoCollectionNames collectionName) where T : BaseModel
    {
        return mongoDb.GetCollection<T>(collectionName.ToString());
    }

    public static Task DeleteCollection(MongoCollectionNames collectionName)
    {
        return mongoDb.DropCollectionAsync(collectionName.ToString());
    }

    public async Task<List<T>> GetAllAsync<T>(string customerId, MongoCollectionNames collectionName, SortDefinition<T> sortDefinition = null) where T : BaseModel
    {
        // The field name is matched exactly, so documents are found only if they store the
        // customer id under CustomerId.
        FilterDefinition<T> filter = Builders<T>.Filter.Eq("CustomerId", customerId);
        return await SearchAsync<T>(collectionName, filter, sortDefinition).ConfigureAwait(false);
    }

    public Task<T> GetByIdAsync<T>(MongoCollectionNames collectionName, string id) where T : BaseModel
    {
        // Matches on the stored field "id", then defers to the filter overload of GetByIdAsync.
        var filter = Builders<T>.Filter.Eq("id", id);
        return GetByIdAsync<T>(collectionName, filter);
    }

    public Task<List<T>> SearchAsync<T>(MongoCollectionNames collectionName, IDictionary<string, object> searchParameters, SortDefinition<T> sortDefinition = null, PaginationOption paginationOption = null) where T : BaseModel
    {
        // The dictionary is turned into a filter by CreateFilterDefinition, then the filter
        // overload does the locked query.
        var filter = CreateFilterDefinition<T>(searchParameters);
        return SearchAsync<T>(collectionName, filter, sortDefinition, paginationOption);
    }

    public async Task<List<T>> SearchAsync<T>(MongoCollectionNames collectionName, FilterDefinition<T> filter, SortDefinition<T> sortDefinition = null, PaginationOption paginationOption = null) where T : BaseModel
    {
        var startTime = DateTime.Now;
        // The lock is taken before the try block, so ReleaseLock in the finally runs only once the
        // lock is held.
        await AcquireLock(collectionName, false);
        try
        {
            return await GetCollection<T>(collectionName).AggregateByPagination(filter, sortDefinition, paginationOption);
        }
        catch (Exception ex)
        {
            _logger?.LogError($"SearchAsync<{typeof(T).Name}>Exception: collectionName: {collectionName}, {ex.Message}");
            _logger?.LogError("SearchAsync<> StackTrace: {stackTrace}", ex.StackTrace);
            // A failed query returns an empty list, so callers cannot tell an error from a search
            // with no matches.
            return [];
        }
        finally
        {
            ReleaseLock(collectionName, false);
            var endTime = DateTime.Now;
            // A null filter logs as an empty string.
            var queryJson = filter?.RenderToBsonDocument().ToJson() ?? "";
            var callerTree = GetCallerTree();

            // Elapsed time is in seconds rounded to two places, so a 1.237 s query logs as 1.24.
            _logger?.LogInformation("Executed SearchAsync<T> on collection : {collectionName}, filter: '{queryJson}', called from: {callerTree}, time taken (in secs): {timeTakenInMills}", 
                collectionName, queryJson, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));
            _logger?.LogInformation("{line}", lineOfStars);
        }
    }

    public async Task<List<T>> DistinctAsync<T>(MongoCollectionNames collectionName, List<string> fieldNames, FilterDefinition<T> filter, SortDefinition<T> sortDefinition = null, PaginationOption paginationOption = null) where T : BaseModel
    {
        var startTime = DateTime.Now;
        await AcquireLock(collectionName, false);
        try
        {
            // Paging and sorting are left to DistinctByPagination; on error the list is empty, as
            // in SearchAsync.
            return await GetCollection<T>(collectionName).DistinctByPagination(fieldNames, filter, sortDefinition, paginationOption);
        }
        catch (Exception ex)
        {
            _logger?.LogError($"DistinctAsync<{typeof(T).Name}>Exception: collectionName: {collectionName}, {ex.Message}");
            _logger?.LogError("DistinctAsync<> StackTrace: {stackTrace}", ex.StackTrace);
            return [];
        }
        finally
        {
            ReleaseLock(collectionName, false);
            var endTime = DateTime.Now;
            var queryJson = filter?.RenderToBsonDocument().ToJson() ?? "";
            var callerTree = GetCallerTree();
            _logger?.LogInformation($"Executed DistinctAsync<T> on {collectionName}, query: {queryJson}, called from: {callerTree}, time taken (in secs) {Math.Round((endTime - startTime).TotalSeconds, 2)}");
            _logger?.LogInformation(lineOfStars);
        }
    }

    public Task<long> Count<T>(MongoCollectionNames collectionName, IDictionary<string, object> searchParameters = null) where T : BaseModel
    {
        var filter = CreateFilterDefinition<T>(searchParameters);
        return Count<T>(collectionName, filter);
    }
    /// <summary>
    /// A failed count logs the error and returns 0.
    /// </summary>
    public async Task<long> Count<T>(MongoCollectionNames collectionName, FilterDefinition<T> filter = null) where T : BaseModel
    {
        var startTime = DateTime.Now;
        await AcquireLock(collectionName, false);
        // The null check comes after the lock is taken; an Empty filter counts every document in
        // the collection.
        if (filter == null)
            filter = Builders<T>.Filter.Empty;
        long count = 0;
        try
        {
            count = await GetCollection<T>(collectionName).CountDocumentsAsync(filter).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("Count<{T}>Exception: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
            _logger?.LogError("Count<> StackTrace: {stackTrace}", ex.StackTrace);
        }
        finally
        {
            ReleaseLock(collectionName, false);
            var endTime = DateTime.Now;
            var queryJson = filter?.RenderToBsonDocument().ToJson() ?? "";
            var callerTree = GetCallerTree();
            _logger?.LogInformation("Executed Count<T> on collection : {collectionName}, filter: '{queryJson}', called from: {callerTree}, time taken (in secs): {timeTakenInMills}", 
                collectionName, queryJson, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));
            _logger?.LogInformation("{line}", lineOfStars);
        }
        return count;
    }

    public async Task Create<T>(MongoCollectionNames collectionName, T modelToSave) where T : BaseModel
    {
        var startTime = DateTime.Now;
        // Like the list overloads, the single-item overload prepares the model before locking,
        // so slow preparation does not hold the lock.
        await PrepareModel(modelToSave).ConfigureAwait(false);
        await AcquireLock(collectionName, true);
        try
        {
            // A failed insert, such as a duplicate id, is rethrown after logging, so the caller
            // must handle it.
            await GetCollection<T>(collectionName).InsertOneAsync(modelToSave).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("Create<{T}>Exception: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
            _logger?.LogError("Create<> StackTrace: {stackTrace}", ex.StackTrace);
            // The model is written to the log as indented JSON to show exactly what failed to
            // insert.
            _logger?.LogError("Data being saved: {data}", JsonSerializer.Serialize(modelToSave, jsonSerializerOptions));
            throw;
        }
        finally
        {
            ReleaseLock(collectionName, true);
            var endTime = DateTime.Now;
            var callerTree = GetCallerTree();
            _logger?.LogInformation("Executed Create<T> on collection : {collectionName}, called from: {callerTree}, time taken (in secs): {timeTakenInMills}",
                collectionName, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));
            _logger?.LogInformation("{line}", lineOfStars);
        }
    }
    public async Task Create<T>(MongoCollectionNames collectionName, List<T> modelsToSave) where T : BaseModel
    {
        // A null or empty list returns at once, without preparing models, locking or calling the
        // server.
        if (modelsToSave == null || modelsToSave.Count == 0)
            return;
        var startTime = DateTime.Now;
        foreach (var modelToSave in modelsToSave)
            await PrepareModel(modelToSave).ConfigureAwait(false);
        await AcquireLock(collectionName, true);
        try
        {
            // On failure the exception is logged and rethrown, so the caller learns that some or
            // all of the inserts were lost.
            await GetCollection<T>(collectionName).InsertManyAsync(modelsToSave).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("Create<{T}>Exception: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
            _logger?.LogError("Create<> StackTrace: {stackTrace}", ex.StackTrace);
            throw;
        }
        finally
        {
            ReleaseLock(collectionName, true);
            var endTime = DateTime.Now;
            var callerTree = GetCallerTree();
            _logger?.LogInformation("Executed Create<T> on collection : {collectionName}, called from: {callerTree}, time taken (in secs): {timeTakenInMills}",
                collectionName, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));
            _logger?.LogInformation("{line}", lineOfStars);
        }
    }
    public async Task Create<T>(MongoCollectionNames collectionName, IReadOnlyCollection<T> modelsToSave) where T : BaseModel
    {
        if (modelsToSave == null || modelsToSave.Count == 0)
            return;
        var startTime = DateTime.Now;
        foreach (var modelToSave in modelsToSave)
            await PrepareModel(modelToSave).ConfigureAwait(false);
        await AcquireLock(collectionName, true);
        try
        {
            // InsertManyAsync is ordered by default, so it stops at the first failing document,
            // and the documents before it stay inserted.
            await GetCollection<T>(collectionName).InsertManyAsync(modelsToSave).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("Create<{T}>Exception: collectionName: {collectionName}, {message}", typeof(T).Name, collectionName, ex.Message);
            _logger?.LogError("Create<> StackTrace: {stackTrace}", ex.StackTrace);
            throw;
        }
        finally
        {
            ReleaseLock(collectionName, true);
            var endTime = DateTime.Now;
            var callerTree = GetCallerTree();
            _logger?.LogInformation("Executed Create<T> on collection : {collectionName}, called from: {callerTree}, time taken (in secs): {timeTakenInMills}",
                collectionName, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));
            _logger?.LogInformation("{line}", lineOfStars);
        }
    }
    /// <summary>
    /// Returns false instead of throwing on any error, and true only when the server acknowledged
    /// the replace and either matched the document or inserted it.
    /// </summary>
    public async Task<bool> SaveAsync<T>(MongoCollectionNames collectionName, T modelToSave) where T : BaseModel
    {
        var startTime = DateTime.Now;
        try
        {
            await AcquireLock(collectionName, false);
            // The match is by id; a document not stored yet is inserted (upsert). A copy whose id was
            // cleared gets a new one, as PrepareModel gives it.
            if (string.IsNullOrWhiteSpace(modelToSave.id))
                modelToSave.id = (await GetNextId().ConfigureAwait(false)).ToString();
            // The filter compares the id property, and the whole document is replaced, so fields
            // missing from the model are removed from the stored copy.
            var res = await GetCollection<T>(collectionName).ReplaceOneAsync(x => x.id == modelToSave.id, modelToSave, new ReplaceOptions { IsUpsert = true }).ConfigureAwait(false);
            // A replace that matches a document but changes nothing still has MatchedCount 1 and
            // counts as saved.
            return res.IsAcknowledged && (res.MatchedCount == 1 || res.UpsertedId != null);
        }
        catch (Exception ex)
        {
            _logger?.LogError($"SaveAsync<{typeof(T).Name}>Exception: collectionName: {collectionName}, {ex.Message}");
            _logger?.LogError("SaveAsync<> StackTrace: {stackTrace}", ex.StackTrace);
            return false;
        }
        finally
        {
            ReleaseLock(collectionName, false);
            var endTime = DateTime.Now;
            var callerTree = GetCallerTree();
            _logger?.LogInformation("Executed SaveAsync<T> on collection : {collectionName}, called from: {callerTree}, time taken (in secs): {timeTakenInMills}",
                collectionName, string.Join(Environment.NewLine, callerTree), Math.Round((endTime - startTime).TotalSeconds, 2));
            _logger?.LogInformation("{line}", lineOfStars);
        }
    }

    /// <summary>
    /// Models are saved one at a time, each under its own lock, and later models are still saved
    /// after a failure. The result is false if any save failed, and true for an empty list.
    /// </summary>
    public async Task<bool> SaveAsync<T>(MongoCollectionNames collectionName, List<T> modelsToSave) where T : BaseModel
    {
        var allSavedOk = true;
        foreach (var model in modelsToSave)
            if (!await SaveAsync(collectionName, model).ConfigureAwait(false))
                allSavedOk = false;

        return allSavedOk;
    }
}
