using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DordaNix.Library;
using DordaNix.Library.Messages;
namespace WLDesktopApp.ViewModels;

/// <summary>
/// View model class for GetDatabaseConnectionInfoUserControl.
/// </summary>
public partial class GetDatabaseConnectionInfoViewModel
	: BaseViewModel
{
	/// <summary>
	/// Whether to install the database locally.
	/// </summary>
	[ObservableProperty]
	private bool _installDbLocally = true;

	/// <summary>
	/// Whether to perform data migration.
	/// </summary>
	[ObservableProperty]
	private bool _enableDataMigration = true;

	/// <summary>
	/// Whether to disable data migration.
	/// </summary>
	[ObservableProperty]
	private bool _disableDataMigration = false;

	/// <summary>
	/// Whether to connect to remote database.
	/// </summary>
	[ObservableProperty]
	private bool _connectToRemoteDb;

	/// <summary>
	/// Our remote computer's name.
	/// </summary>
	[ObservableProperty]
	private string? _remoteComputerName;

	/// <summary>
	/// Our remote computer's port.
	/// </summary>
	[ObservableProperty]
	private string? _remoteComputerPort = "27017";

	/// <summary>
	/// Name of database.
	/// </summary>
	[ObservableProperty]
	private string? _databaseName;

	/// <summary>
	/// Whether our current database can have its data in it migrated.
	/// </summary>
    [ObservableProperty]
    public bool _canMigrateData;

    /// <summary>
    /// Proceed to next step of installation.
    /// </summary>
    [RelayCommand]
	private void Proceed()
	{
		// The remote fields are checked only when a remote server is chosen.
		if (ConnectToRemoteDb)
		{
			if (string.IsNullOrWhiteSpace(RemoteComputerName))
			{
				UtilsType.ShowErrorMessage("Remote Computer Name must be entered.");
				return;
			}

			// Empty and whitespace values are caught here so they get this message instead of the
			// range message below.
			if (string.IsNullOrWhiteSpace(RemoteComputerPort))
			{
				UtilsType.ShowErrorMessage("Remote Computer Port must be entered.");
				return;
			}

			if (string.IsNullOrWhiteSpace(DatabaseName))
			{
				UtilsType.ShowErrorMessage("Database Name must be entered.");
				return;
			}

            // TryParse into ushort rejects text, negative numbers and anything over 65535. For
            // example "70000" fails to parse, while "80" parses but is rejected by the 1024 floor,
            // so only 1025 to 65535 gets through.
            if (!ushort.TryParse(RemoteComputerPort, out ushort parsedPortValue) ||
                parsedPortValue <= 1024 || parsedPortValue > 65535)
            {
                UtilsType.ShowErrorMessage("Port number must be an integer between 1025 - 65535.");
                return;
			}
		}

		// The message carries the parsed port, not the text. With the default "27017" it becomes
		// 27017.
		ContinueFirstTimeSetupMessage contMsg =
			new ContinueFirstTimeSetupMessage
			{
				InstallDbLocally = InstallDbLocally,
				ConnectToRemoteDb = ConnectToRemoteDb,
				RemoteComputerName = RemoteComputerName,
				RemoteComputerPort = ushort.TryParse(RemoteComputerPort, out ushort portValue) ? portValue : (ushort)27017,
				DatabaseName = DatabaseName,
				IsDataMigrationEnabled = EnableDataMigration
			};

		// The message goes to whoever registered with the default WeakReferenceMessenger. That
		// registration does not keep the recipients alive.
		WeakReferenceMessenger.Default.Send(contMsg);
    }
}
