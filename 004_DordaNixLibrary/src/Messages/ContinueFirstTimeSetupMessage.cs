/*
 * Mutable holder whose public fields default to false or null until a sender sets them.
 */
namespace DordaNix.Library.Messages;

public class ContinueFirstTimeSetupMessage
{
    public bool IsDataMigrationEnabled { get; set; }

    public bool InstallDbLocally = false;

    public bool ConnectToRemoteDb = false;

    public string? RemoteComputerName = null;

    public int? RemoteComputerPort = null;

    public string? DatabaseName = null;
}
