namespace WLWebApp.Resources
{
    /// <summary>
    /// Marker class for the localized message resources, used as IStringLocalizer&lt;LocalizedMessages&gt;.
    /// </summary>
    public class LocalizedMessages
    {
    }
}
