namespace Telrino.TBF.WinClientWPF.Models
{
    /// <summary>
    /// A recipient of a ServerTransfer, mapped from TransferRecipientResponse.
    /// </summary>
    public class ServerTransferRecipient
    {
        public string Email { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
