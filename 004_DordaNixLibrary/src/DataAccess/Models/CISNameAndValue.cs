/*
 * Holds a single name and value pair, both parts optional.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class CISNameAndValue : BaseModel
    {
        #region Properties
        public string? CISName { get; set; }
        public string? CISValue { get; set; }

        #endregion Properties
    }
}
