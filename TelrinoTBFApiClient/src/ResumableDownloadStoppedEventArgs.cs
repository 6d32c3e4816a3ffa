/*
 * Event data for a stopped download, giving bytes transferred out of the total.
 */
using System;

namespace Telrino.TBF.ApiClient
{
    public class ResumableDownloadStoppedEventArgs : EventArgs
    {
        public long BytesTransferred { get; set; }

        public long TotalBytes { get; set; }
    }
}
