/*
 * Separates downloading a single file from downloading a whole transfer.
 */
namespace Telrino.TBF.WinClientWPF.Models
{
    public enum DownloadType
    {
        File,
        Transfer
    }
}
