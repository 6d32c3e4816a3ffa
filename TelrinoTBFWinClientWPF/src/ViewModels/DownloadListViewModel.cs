/*
 * Shows the current user's file and transfer downloads, taken from the shared download client, and
 * offers commands whose availability depends on each item's Status. Populate loads the items
 * matching the profile's confirmation code and marks them all paused. Resume then moves an item to
 * Initializing and restarts it from its current byte offset, while retry restarts a cancelled item
 * from zero. The Downloads collection mirrors the client's Files and Transfers lists: AddDownload
 * and removeDownload change both, and removals are saved through SaveDownloads. A transfer holds
 * FileDownloads, and pause and cancel also act on those children.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;

using Telrino.TBF.WinClientWPF.Models;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class DownloadListViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// The bound list; it must stay in step with the client's Files and Transfers lists, which
        /// AddDownload and removeDownload both update.
        /// </summary>
        public ObservableCollection<IDownload> Downloads { get; set; }

        private ICommand _showDownloadInExplorerCommand;
        private ICommand _pauseDownloadCommand;
        private ICommand _resumeDownloadCommand;
        private ICommand _cancelDownloadCommand;
        private ICommand _retryDownloadCommand;
        private ICommand _removeDownloadCommand;
        private ICommand _clearDownloadsCommand;

        public ICommand ShowDownloadInExplorerCommand
        {
            get
            {
                if (_showDownloadInExplorerCommand == null)
                {
                    // The command parameter is the IDownload from the binding, and CanExecute
                    // reads its Status directly, so only completed items can be shown in Explorer.
                    _showDownloadInExplorerCommand = new RelayCommand<IDownload>(
                        (x) => showDownloadInExplorer(x),
                        x => x.Status == DownloadStatus.Completed);
                }
                return _showDownloadInExplorerCommand;
            }
        }

        public ICommand PauseDownloadCommand
        {
            get
            {
                if (_pauseDownloadCommand == null)
                {
                    _pauseDownloadCommand = new RelayCommand<IDownload>(
                        (x) => pauseDownload(x),
                        (x) => x.Status == DownloadStatus.Queued || x.Status == DownloadStatus.Downloading);
                }
                return _pauseDownloadCommand;
            }
        }

        public ICommand ResumeDownloadCommand
        {
            get
            {
                if (_resumeDownloadCommand == null)
                {
                    _resumeDownloadCommand = new RelayCommand<IDownload>(
                        (x) => resumeDownload(x),
                        (x) => x.Status == DownloadStatus.Paused);
                }
                return _resumeDownloadCommand;
            }
        }

        public ICommand CancelDownloadCommand
        {
            get
            {
                if (_cancelDownloadCommand == null)
                {
                    // Cancelling is offered only for paused items, so a running download has to be
                    // paused before it can be cancelled.
                    _cancelDownloadCommand = new RelayCommand<IDownload>(
                        (x) => cancelDownload(x),
                        (x) => x.Status == DownloadStatus.Paused);
                }
                return _cancelDownloadCommand;
            }
        }

        public ICommand RetryDownloadCommand
        {
            get
            {
                if (_retryDownloadCommand == null)
                {
                    // Retry is offered only for cancelled items, which cancelDownload has already
                    // reset to zero progress.
                    _retryDownloadCommand = new RelayCommand<IDownload>(
                        (x) => retryDownload(x),
                        (x) => x.Status == DownloadStatus.Cancelled);
                }
                return _retryDownloadCommand;
            }
        }

        public ICommand RemoveDownloadCommand
        {
            get
            {
                if (_removeDownloadCommand == null)
                {
                    // Removing drops finished or cancelled items from the lists; it deletes no
                    // files on disk.
                    _removeDownloadCommand = new RelayCommand<IDownload>(
                        (x) => removeDownload(x),
                        (x) => x.Status == DownloadStatus.Cancelled || x.Status == DownloadStatus.Completed);
                }
                return _removeDownloadCommand;
            }
        }

        public ICommand ClearDownloadsCommand
        {
            get
            {
                if (_clearDownloadsCommand == null)
                {
                    _clearDownloadsCommand = new RelayCommand(
                        () => clearDownloads(),
                        () => true);
                }
                return _clearDownloadsCommand;
            }
        }

        
        public DownloadListViewModel()
        {
            Downloads = new ObservableCollection<IDownload>();
            // Populate reads MainViewModel.Instance at construction time, so the download client
            // must exist before this view model is created.
            Populate();
        }

        public void Populate()
        {
            Downloads.Clear();

            // Files and transfers are merged, and only those with the current profile's
            // confirmation code are kept; with 3 files and 2 transfers, of which 4 match, the list
            // gets 4 rows.
            var queryDownloads =
                MainViewModel.Instance.DownloadClient.Downloads.Files.Cast<IDownload>()
                .Concat(MainViewModel.Instance.DownloadClient.Downloads.Transfers.Cast<IDownload>())
                .Where(d => d.UserConfirmationCode == Profile.Instance.ConfirmationCode);

            foreach (var download in queryDownloads)
            {
                // Every loaded item is forced to paused and stopped, so nothing shows as running
                // until the user resumes it; Clear above stops duplicates when Populate is called
                // again.
                download.Status = DownloadStatus.Paused;
                download.Stopped = true;
                Downloads.Add(download);
            }
        }

        /// <summary>
        /// The item is added to the view list, registered with the client and started at once.
        /// </summary>
        public void AddDownload(IDownload download)
        {
            Downloads.Add(download);
            MainViewModel.Instance.DownloadClient.AddDownload(download);
            MainViewModel.Instance.DownloadClient.StartNewDownload(download);
        }

        private void showDownloadInExplorer(IDownload download)
        {
            // The /select switch opens Explorer with the file highlighted, and the quotes keep
            // paths with spaces intact.
            Process.Start("explorer.exe", string.Format("/select, \"{0}\"", download.Path));
        }

        private void pauseDownload(IDownload download)
        {
            Console.WriteLine("Pausing " + download.Name);

            // For a transfer, only children that are downloading get the Stopped flag; their own
            // Status is left unchanged.
            download.Stopped = true;

            if (download is TransferDownload)
            {
                var stopFiles = ((TransferDownload)download).FileDownloads.Where(x => x.Status == DownloadStatus.Downloading);

                foreach (var file in stopFiles)
                    file.Stopped = true;
            }

            download.Status = DownloadStatus.Paused;
        }

        private void resumeDownload(IDownload download)
        {
            Console.WriteLine("Resuming " + download.Name);

            download.Stopped = false;
            // Status stays Initializing until the client reports progress again.
            download.Status = DownloadStatus.Initializing;

            if (download is FileDownload)
            {
                var dl = (FileDownload)download;
                // A file resumes from its BytesTransferred offset, and a transfer is restarted
                // with true, unlike the 0 and false that retry passes.
                MainViewModel.Instance.DownloadClient.StartFileDownload(dl, dl.BytesTransferred);
            }
            else if (download is TransferDownload)
            {
                var dl = (TransferDownload)download;
                MainViewModel.Instance.DownloadClient.StartTransferDownload(dl, true);
            }
        }

        private void cancelDownload(IDownload download)
        {
            Console.WriteLine("Cancelling " + download.Name);

            // Cancelling resets progress and deletes the partial files on disk, so a later retry
            // starts over.
            download.Stopped = true;
            download.Status = DownloadStatus.Cancelled;

            if (download is TransferDownload)
            {
                var transfer = (TransferDownload)download;
                
                foreach (var file in transfer.FileDownloads)
                {
                    file.Status = DownloadStatus.Cancelled;
                    file.BytesTransferred = 0;
                    file.ProgressPercentage = 0;
                    
                    if (File.Exists(file.Path))
                        File.Delete(file.Path);
                }

                transfer.BytesTransferred = 0;
                transfer.ProgressPercentage = 0;

                // Directory.Delete without the recursive flag succeeds only on an empty folder;
                // any failure is ignored and the folder stays.
                if (Directory.Exists(download.Path))
                {
                    try
                    {
                        Directory.Delete(download.Path);
                    }
                    catch (Exception) { }
                }
            }
            else if (download is FileDownload)
            {
                if (File.Exists(download.Path))
                    File.Delete(download.Path);
            }

            // Cleared only after the files under this path have been deleted.
            download.Path = null;
        }

        private void retryDownload(IDownload download)
        {
            Console.WriteLine("Retrying " + download.Name);

            download.Stopped = false;
            download.Status = DownloadStatus.Initializing;

            if (download is FileDownload)
            {
                var dl = (FileDownload)download;
                // Retry restarts from byte 0, and a transfer restarts with false, so earlier
                // progress is discarded.
                MainViewModel.Instance.DownloadClient.StartFileDownload(dl, 0);
            }
            else if (download is TransferDownload)
            {
                var dl = (TransferDownload)download;
                MainViewModel.Instance.DownloadClient.StartTransferDownload(dl, false);
            }
        }

        private void removeDownload(IDownload download, bool saveMetadata = true)
        {
            // Removes the item from both the view list and the client's list, then saves the
            // client's download list.
            Downloads.Remove(download);

            if (download is FileDownload)
                MainViewModel.Instance.DownloadClient.Downloads.Files.Remove((FileDownload)download);
            else if (download is TransferDownload)
                MainViewModel.Instance.DownloadClient.Downloads.Transfers.Remove((TransferDownload)download);

            MainViewModel.Instance.DownloadClient.SaveDownloads();
        }

        private void clearDownloads()
        {
            // ToList takes a snapshot, because removeDownload removes items from Downloads while
            // this loop runs, and enumerating the live collection during removal would throw.
            var queryClearable = Downloads.ToList().Where(x => x.Status == DownloadStatus.Completed || x.Status == DownloadStatus.Cancelled);

            foreach (var download in queryClearable)
            {
                removeDownload(download, false);
            }

            MainViewModel.Instance.DownloadClient.SaveDownloads();
        }
    }
}
