namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// The schedule that queued messages of a customer may be limited to.
    /// </summary>
    public class OfficeSchedule
    {
    }
}
