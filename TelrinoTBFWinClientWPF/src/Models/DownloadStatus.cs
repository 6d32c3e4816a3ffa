/*
 * Lifecycle stages of a download, from initializing to completed.
 */
namespace Telrino.TBF.WinClientWPF.Models
{
    public enum DownloadStatus
    {
        Initializing,
        Queued,
        Downloading,
        Paused,
        Cancelled,
        Completed
    }
}
