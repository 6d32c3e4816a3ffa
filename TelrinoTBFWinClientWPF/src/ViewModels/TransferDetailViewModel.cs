/*
 * Presents one ServerTransfer as a list row. Each property reads through to the wrapped transfer,
 * and each setter writes into it and raises a change notification under the property's own name.
 * The download command is enabled only while Status is exactly "Available". Running it builds a
 * queued TransferDownload with one FileDownload per file, hands it to the main view model's
 * downloads list and opens that list. OwnedByUser is false here unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telrino.TBF.WinClientWPF.Models;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// One transfer in a list, over the service's ServerTransfer.
    /// </summary>
    public class TransferDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Protected so that subclasses can read the transfer directly.
        /// </summary>
        protected ServerTransfer _transfer;
        private ICommand _downloadTransferCommand;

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
        /// The user's own transfer downloads without its password.
        /// </summary>
        protected virtual bool OwnedByUser
        {
            get { return false; }
        }

        public ICommand DownloadTransferCommand
        {
            get
            {
                // The string comparison is exact and case-sensitive, so any other status,
                // including one set through Status, disables downloading.
                return _downloadTransferCommand ?? (_downloadTransferCommand = new RelayCommand(downloadTransfer, () => _transfer.Status == "Available"));
            }
        }

        /// <summary>
        /// Queues the whole transfer, file by file, in the downloads list and opens it.
        /// </summary>
        private void downloadTransfer()
        {
            // Sizes come from the transfer and from each file, and the transfer's password flag is
            // copied onto every file download.
            var download = new TransferDownload
            {
                Id = _transfer.Id,
                Name = _transfer.Title,
                TotalBytes = _transfer.Size,
                Status = DownloadStatus.Queued,
                PasswordProtected = _transfer.PasswordProtected,
                OwnedByUser = OwnedByUser,
                FileDownloads = _transfer.Files.Select(f => new FileDownload
                {
                    Id = f.Id,
                    Name = f.Name,
                    TotalBytes = f.Size,
                    Status = DownloadStatus.Queued,
                    PasswordProtected = _transfer.PasswordProtected
                }).ToList()
            };
            // Added before the list is opened, so the new download is already in it when it shows.
            MainViewModel.Instance.DownloadsListViewModel.AddDownload(download);
            MainViewModel.Instance.OpenDownloadsListCommand.Execute(null);
        }

        /// <summary>
        /// The transfer's page on the website, where its recipients download it.
        /// </summary>
        public string DownloadPageUrl
        {
            // Backed by the transfer's DownloadUrl; the notification uses this property's name.
            get { return _transfer.DownloadUrl; }
            set
            {
                _transfer.DownloadUrl = value;
                OnPropertyChanged("DownloadPageUrl");
            }
        }
    }
}
