/*
 * Compatibility record holding its numeric id, free-text notes and a list of name/value pairs that
 * starts empty.
 */
using DordaNix.Library.DataAccess;
using System.Collections.Generic;

namespace DordaNix.Library.Api.Responses
{
    public class CompatibilityResponse
    {
        public List<NameAndValue> CompatibilityValues { get; set; } = new List<NameAndValue>();

        public long CompatibilityID { get; set; }
        public string CompatibilityNotes { get; set; }
    }
}
