/*
 * Keeps four Azure connection strings as constants. Three use the Storage account format, with
 * protocol, account name, key and endpoint suffix. The fourth is a Service Bus string with an
 * endpoint and a shared access key.
 */
namespace DordaNix.Library.Types;

public static class AzureConstants
{
	public const string ImagesStorageConnectionString =
		"DefaultEndpointsProtocol=https;AccountName=<images-storage-account>;AccountKey=<images-storage-account-key>;EndpointSuffix=core.windows.net";

	public const string DesktopApiLogsStorageConnectionString =
		"DefaultEndpointsProtocol=https;AccountName=<desktop-api-logs-storage-account>;AccountKey=<desktop-api-logs-storage-account-key>;EndpointSuffix=core.windows.net";

	public const string OnlineApiLogsStorageConnectionString =
		"DefaultEndpointsProtocol=https;AccountName=<online-api-logs-storage-account>;AccountKey=<online-api-logs-storage-account-key>;EndpointSuffix=core.windows.net";

	/// <summary>
	/// Because each value is const, it is compiled into every caller, so a change takes effect only
	/// after those callers are rebuilt.
	/// </summary>
	public const string ServiceBusConnectionStringForAdminTasks = "Endpoint=sb://<service-bus-namespace>.servicebus.windows.net/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=<service-bus-shared-access-key>";
}
