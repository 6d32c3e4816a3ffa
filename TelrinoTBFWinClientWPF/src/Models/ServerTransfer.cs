using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telrino.TBF.WinClientWPF.Models
{
    /// <summary>
    /// A transfer as the service reports it, mapped from TransferDetailResponse in App.OnStartup.
    /// </summary>
    public class ServerTransfer
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string SenderName { get; set; }
        /// <summary>
        /// The recipient's address for a received transfer, the recipients for a sent one.
        /// </summary>
        public string SentTo { get; set; }
        public long Size { get; set; }
        public int FileCount { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime? ExpirationDateTime { get; set; }
        public bool ShowInHistory { get; set; }
        public string DownloadUrl { get; set; }
        public bool PasswordProtected { get; set; }
        public List<ServerFile> Files { get; set; }
        public ObservableCollection<ServerTransferRecipient> Recipients { get; set; }
    }
}
