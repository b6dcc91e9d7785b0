using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using WLWebApp.Resources;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.DataAccess.SqlServerDb;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using WLDesktopApp;
using WLDesktopApp.Helpers;

namespace WLDesktopSharedStartup;

/// <summary>
/// First-run move of the older SQL Server database into MongoDB. Rows become documents through
/// BaseModel.CreateFromDataRow (columns matched to properties by name) and are written with the
/// MongoDbManager save methods; the old database is only read.
/// </summary>
public class DataMigrator
{
    /// <summary>
    /// The old program kept the customer id in this setting.
    /// </summary>
    private const string CustomerIdSettingName = nameof(ObsoleteSettingNameEnum.CustomerUserId);

    private readonly IStringLocalizer<LocalizedMessages> localizer;
    private readonly IConfiguration configuration;
    private readonly ILoggerFactory loggerFactory;
    private readonly ILogger<DataMigrator> logger;

    public DataMigrator(IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory)
    {
        this.localizer = localizer;
        this.configuration = configuration;
        this.loggerFactory = loggerFactory;
        logger = loggerFactory.CreateLogger<DataMigrator>();
    }

    /// <summary>
    /// The documents go into a Mongo database named like the SQL Server database. A table that
    /// fails is counted in the summary and the move goes on with the next one.
    /// </summary>
    public async Task<(string MongoDbName, string? customerId, string? errorMessage)> MigrateData(string computer, string instance, string sqlDb, bool isNt, string user, string password, string mongoConnectionString)
    {
        TransferSummary summary = new TransferSummary { DatabaseName = sqlDb, StartTime = DateTime.Now };
        try
        {
            SQLServerDbManager sqlDbManager = new SQLServerDbManager(GetSqlConnectionString(computer, instance, sqlDb, isNt, user, password));
            summary.CustomerId = await GetCustomerIdAsync(sqlDbManager).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(summary.CustomerId))
            {
                return (sqlDb, null, $"No customer id found in database: {sqlDb}");
            }

            MongoDbManager db = new MongoDbManager(mongoConnectionString, sqlDb, localizer, ApiCredentials.FromConfig(configuration), true, loggerFactory);
            string customerId = summary.CustomerId;

            await TransferTableAsync<Setting>(sqlDbManager, summary, TableNamesEnum.Settings, m => db.SaveSettingAsync(customerId, m),
                m => !Enum.IsDefined(typeof(ObsoleteSettingNameEnum), m.SettingName ?? string.Empty)).ConfigureAwait(false);
            await TransferTableAsync<eBaySellerAccount>(sqlDbManager, summary, TableNamesEnum.eBaySellerAccounts, m => db.SaveeBaySellerAccount(customerId, m)).ConfigureAwait(false);
            await TransferTableAsync<ConsignorPolicy>(sqlDbManager, summary, TableNamesEnum.ConsignorPolicies, m => db.SaveConsignorPolicy(customerId, m)).ConfigureAwait(false);
            await TransferTableAsync<Consignor>(sqlDbManager, summary, TableNamesEnum.Consignors, m => db.SaveConsignor(customerId, m)).ConfigureAwait(false);
            await TransferTableAsync<CustomFieldGroup>(sqlDbManager, summary, TableNamesEnum.CustomFieldGroups, m => db.SaveCustomFieldGroupAsync(customerId, m)).ConfigureAwait(false);
            await TransferTableAsync<CustomField>(sqlDbManager, summary, TableNamesEnum.CustomFields, m => db.SaveCustomFieldAsync(customerId, m)).ConfigureAwait(false);
            await TransferTableAsync<StoreCategory>(sqlDbManager, summary, TableNamesEnum.StoreCategories, m => db.SaveStoreCategory(customerId, m)).ConfigureAwait(false);
            await TransferTableAsync<Listing>(sqlDbManager, summary, TableNamesEnum.Listing, m => db.SaveListingAsync(customerId, m)).ConfigureAwait(false);
            await TransferTableAsync<Transaction>(sqlDbManager, summary, TableNamesEnum.Transactions, m => db.SaveTransaction(customerId, m)).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            summary.ErrorMessage = ex.Message;
        }
        finally
        {
            summary.TotalTimeInSecsForTransfer = (DateTime.Now - summary.StartTime).TotalSeconds;
            logger.LogInformation("Data migration summary: {summary}", JsonSerializer.Serialize(summary));
        }

        return (sqlDb, summary.CustomerId, summary.ErrorMessage);
    }

    /// <summary>
    /// Reads the old SQL Server connection from the setup file in the user's profile.
    /// </summary>
    public static async Task<string?> GetCustomerIdFromSettings(string sqlDbName)
    {
        string setupFileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), SharedNonUIConstantsType.RELATIVE_SETUP_PATH_AND_FILE_NAME);
        Dictionary<string, string> valueByKey = new(StringComparer.CurrentCultureIgnoreCase);
        foreach (string line in await File.ReadAllLinesAsync(setupFileName).ConfigureAwait(false))
        {
            int index = line.IndexOf(SharedNonUIConstantsType.EQUALSIGN, StringComparison.Ordinal);
            if (index >= 0)
            {
                valueByKey[line[..(index + 1)]] = line[(index + 1)..];
            }
        }

        string GetValue(string key) => valueByKey.TryGetValue(key, out string? value) ? value : string.Empty;
        string connectionString = GetSqlConnectionString(GetValue(SharedNonUIConstantsType.COMPUTER_NAME_EQUALS),
            GetValue(SharedNonUIConstantsType.INSTANCE_NAME_EQUALS), sqlDbName,
            bool.TryParse(GetValue(SharedNonUIConstantsType.IS_NT_AUTHENTICATION_NAME_EQUALS), out bool isNt) && isNt,
            GetValue(SharedNonUIConstantsType.USER_NAME_EQUALS), GetValue(SharedNonUIConstantsType.PASSWORD_EQUALS));
        return await GetCustomerIdAsync(new SQLServerDbManager(connectionString)).ConfigureAwait(false);
    }

    private static async Task<string?> GetCustomerIdAsync(SQLServerDbManager sqlDbManager)
    {
        object value = await sqlDbManager.GetSingleValueAsync($"{TableNamesEnum.Settings}", "SettingValue", "SettingName", CustomerIdSettingName).ConfigureAwait(false);
        return value == null || value == DBNull.Value ? null : Convert.ToString(value);
    }

    private static string GetSqlConnectionString(string computer, string instance, string sqlDb, bool isNt, string user, string password)
    {
        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
        {
            DataSource = string.IsNullOrWhiteSpace(instance) ? computer : $"{computer}\\{instance}",
            InitialCatalog = sqlDb,
            IntegratedSecurity = isNt,
        };
        if (!isNt)
        {
            builder.UserID = user;
            builder.Password = password;
        }
        return builder.ConnectionString;
    }

    private async Task TransferTableAsync<T>(SQLServerDbManager sqlDbManager, TransferSummary summary, TableNamesEnum tableName,
        Func<T, Task<bool>> saveAsync, Func<T, bool>? isToBeTransferred = null) where T : BaseModel
    {
        TransferLogRecord record = new TransferLogRecord { TableName = $"{tableName}", DocumentType = typeof(T).Name };
        summary.LogRecords.Add(record);
        DateTime startTime = DateTime.Now;
        try
        {
            DataTable dt = await sqlDbManager.GetAllAsync(tableName).ConfigureAwait(false);
            record.NumRead = dt.Rows.Count;
            foreach (T model in await BaseModel.CreateFromDataTable<T>(summary.CustomerId, dt).ConfigureAwait(false))
            {
                if (isToBeTransferred != null && !isToBeTransferred(model))
                {
                    continue;
                }
                if (await saveAsync(model).ConfigureAwait(false))
                {
                    record.NumTransferred++;
                }
                else
                {
                    record.NumErrors++;
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Transfer of table {tableName} failed", tableName);
            record.NumErrors++;
            record.LastErrorMessage = ex.Message;
        }
        record.TimeTakenInSecs = (DateTime.Now - startTime).TotalSeconds;
    }
}
