namespace Telrino.TBF.WinClientWPF.Models
{
    public enum DownloadStatus
    {
        /// <summary>
        /// Lifecycle of a single download; Cancelled and Completed are end states.
        /// </summary>
        Initializing,
        Downloading,
        Paused,
        Cancelled,
        Completed
    }
}
