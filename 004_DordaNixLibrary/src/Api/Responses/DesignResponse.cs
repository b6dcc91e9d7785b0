/*
 * Holds one description design; assigning a non-blank ID also sets ThemeID.
 */
using System;

namespace DordaNix.Library.Api.Responses
{
    public class DesignResponse
    {
        private string _id;

        public string SiteID { get; set; }
        /// <summary>
        /// ID is left out of Newtonsoft JSON, so the output carries the derived ThemeID instead.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ID { get {

                return _id;
            } set {
                _id = value;

                // A blank or null ID leaves ThemeID unchanged; for example,
                // "eBayDescTemplate_Blue" yields "Blue".
                if (!string.IsNullOrWhiteSpace(_id))
                {
                    ThemeID = _id.Replace("eBayDescTemplate_", "");
                }
            } }

        public string GroupID { get; set; }

        public string ThemeID { get; internal set; }

        [Newtonsoft.Json.JsonIgnore]
        public string ImageURL { get; set; }
        public string Name { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string TemplateXML { get; set; }
    }
}
