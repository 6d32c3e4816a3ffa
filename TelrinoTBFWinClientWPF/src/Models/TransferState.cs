/*
 * Upload state of a transfer, with None as the default value.
 */
namespace Telrino.TBF.WinClientWPF.Models
{
    public enum TransferState
    {
        None,
        Uploading,
        Paused,
        Error
    }
}
