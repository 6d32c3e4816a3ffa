/*
 * Contract for a tracked download: identity and name, byte counts with a percentage, status and
 * type, target path, a stop flag, password details and a confirmation code.
 */
using System;
namespace Telrino.TBF.WinClientWPF.Models
{
    public interface IDownload
    {
        Guid Id { get; set; }
        string Name { get; set; }
        long TotalBytes { get; set; }
        long BytesTransferred { get; set; }
        int ProgressPercentage { get; set; }
        DownloadStatus Status { get; set; }
        DownloadType Type { get; set; }
        string Path { get; set; }
        bool Stopped { get; set; }
        string Password { get; set; }
        bool PasswordProtected { get; set; }
        Guid UserConfirmationCode { get; set; }
    }
}
