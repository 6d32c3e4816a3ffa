/*
 * Statuses of a transfer's details; InProgress carries the DescriptionAttribute text "Uploading"
 * for code that reads descriptions.
 */
using System.ComponentModel;
using Telrino.TBF.ApiClient.Models;

namespace Telrino.TBF.WinClientWPF.Models
{
    public enum TransferDetailStatus
    {
        Canceled,
        Available,
        Failed,
        [Description("Uploading")]
        InProgress,
        Paused,
        Suspended,
        Expired,
        Finalizing
    }
}
