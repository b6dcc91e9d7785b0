namespace SharedUserInterface.Helpers
{
    /// <summary>
    /// Service key under which the host registers WLWebApiClient; the client's calls are static.
    /// </summary>
    public interface IWLWebApiClient
    {
    }
}
