/*
 * Groups the pictures for one variation specific value. PictureID lives in a backing field and is
 * marked JsonIgnore, so it stays out of JSON.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class ListingVariationPicture
    {
        private long _pictureID;
        [JsonIgnore]
        public long PictureID
        {
            get
            {
                return _pictureID;
            }
            set
            {
                _pictureID = value;
            }
        }
        public string VariationSpecificValue { get; set; } = string.Empty;
        public List<Picture> Pictures { get; set; } = [];
    }
}
