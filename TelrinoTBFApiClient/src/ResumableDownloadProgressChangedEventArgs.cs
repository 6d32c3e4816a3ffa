/*
 * Progress data for a resumable download that adds byte counts and a Cancel flag a handler can
 * set. The constructor passes null user state to the base class.
 */
using System.ComponentModel;

namespace Telrino.TBF.ApiClient
{
    public class ResumableDownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public long BytesTransferred { get; set; }
        public long TotalBytes { get; set; }
        public bool Cancel { get; set; }

        public ResumableDownloadProgressChangedEventArgs(int progressPercentage)
            : base(progressPercentage, null)
        {
            // Counts start at zero and Cancel starts false until the raiser fills them in.
            TotalBytes = 0;
            BytesTransferred = 0;
            Cancel = false;
        }
    }
}
