using System;
using System.Collections.Generic;
using Telrino.TBF.WinClientWPF.Models;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// One transfer in a list, over the service's ServerTransfer.
    /// </summary>
    public class TransferDetailViewModel : ViewModelBase
    {
        protected ServerTransfer _transfer;

        public TransferDetailViewModel(ServerTransfer transfer)
        {
            _transfer = transfer;
        }

        public Guid Id
        {
            get { return _transfer.Id; }
        }

        public string Title
        {
            get { return _transfer.Title; }
        }

        public List<ServerFile> Files
        {
            get { return _transfer.Files; }
        }

        public int FileCount
        {
            get { return _transfer.FileCount; }
        }

        public bool PasswordProtected
        {
            get { return _transfer.PasswordProtected; }
        }

        public DateTime? ExpirationDate
        {
            get { return _transfer.ExpirationDateTime; }
        }

        public string Status
        {
            get { return _transfer.Status; }
            set
            {
                _transfer.Status = value;
                OnPropertyChanged("Status");
            }
        }

        public bool ShowInHistory
        {
            get { return _transfer.ShowInHistory; }
            set
            {
                _transfer.ShowInHistory = value;
                OnPropertyChanged("ShowInHistory");
            }
        }

        public long Size
        {
            get { return _transfer.Size; }
            set
            {
                _transfer.Size = value;
                OnPropertyChanged("Size");
            }
        }

        public DateTime CreatedDateTime
        {
            get { return _transfer.CreatedDateTime; }
            set
            {
                _transfer.CreatedDateTime = value;
                OnPropertyChanged("CreatedDateTime");
            }
        }

        /// <summary>
        /// The transfer's page on the website, where its recipients download it.
        /// </summary>
        public string DownloadPageUrl
        {
            get { return _transfer.DownloadUrl; }
            set
            {
                _transfer.DownloadUrl = value;
                OnPropertyChanged("DownloadPageUrl");
            }
        }
    }
}
