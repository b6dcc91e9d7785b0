namespace WLDesktop.Tests;

/// <summary>
/// Azurite's blob service (stubs/azurite, which .ci/run starts on its default port 10000) as the account of the
/// StorageConnectionString setting, as the Key Vault stand-in gives it; the containers are public, so blobs are read back by URL.
/// </summary>
public static class Azurite
{
    public const string ConnectionString = "UseDevelopmentStorage=true";

    private static readonly HttpClient http = new();

    public static Task<byte[]> GetAsync(string url) => http.GetByteArrayAsync(url);
}
