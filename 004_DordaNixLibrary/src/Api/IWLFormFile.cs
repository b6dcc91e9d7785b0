namespace DordaNix.Library.Api
{
    /// <summary>
    /// A file uploaded through a form.
    /// </summary>
    public interface IWLFormFile
    {
    }
}
