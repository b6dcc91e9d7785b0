using System;

namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// Records one listing download request; the start time is set when the record is made.
    /// </summary>
    public class ListingsDownloadedViaApi: BaseModel
    {
        public ListingsDownloadedViaApi(string customerId)
        {
            this.CustomerId = customerId;
            this.RequestReceivedAt = DateTime.UtcNow;
        }

        public DateTime RequestReceivedAt { get; set; }


        /// <summary>
        /// Stays at DateTime's minimum value until the download is finished and the time is set.
        /// </summary>
        public DateTime RequestCompletedAt { get; set; }

        public DateTime? DownloadListingsFrom { get; set; }


        /// <summary>
        /// Together with NumAvailableToDownload this shows progress, for example 40 of 100
        /// downloaded.
        /// </summary>
        public long NumDownloaded { get; set; }

        /// <summary>
        /// Indicates how many listings needs to be downloaded. 
        /// </summary>
        public long NumAvailableToDownload { get; set; }
    }
}
