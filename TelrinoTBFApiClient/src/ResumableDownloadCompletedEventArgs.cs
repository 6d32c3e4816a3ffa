/*
 * Event data for a finished resumable download, with an Exception slot for reporting failure.
 */
using System;

namespace Telrino.TBF.ApiClient
{
    public class ResumableDownloadCompletedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
