/*
 * Provides the view model for one transfer in the upload queue, pairing the server transfer with a
 * locally persisted IncompleteTransfer whose DetailStatus drives every visibility flag and command
 * check. The progress properties raise change notifications, and this instance is passed to
 * DoTransfer. The cancel, pause/resume and remove commands select the row and change DetailStatus.
 * They then mirror the change into Profile.Instance.Data.IncompleteTransfers, matched by Id, and
 * save it. DoInitNewTransfer starts a new upload: it builds and saves the local record, resets the
 * counters, pairs queued files with server files by position, switches the window to the queue
 * tab, then calls DoTransfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Views;
using System.Windows.Threading;

namespace Telrino.TBF.WinClientWPF.ViewModels {
    public class QueuedTransferDetailViewModel : TransferDetailViewModel {
        /// <summary>
        /// Holds the local DetailStatus; all status reads and writes in this class go through it.
        /// </summary>
        protected IncompleteTransfer _incompleteTransfer;
        private long _bytesTransferred;
        private long _bytesRecentlyTransferred;
        private DateTime _lastResumedDateTime;
        private double _transferRate;
        private TimeSpan _timeRemaining;

        private ICommand _cancelTransferCommand;
        private ICommand _pauseTransferCommand;
        private ICommand _removeTransferCommand;

        public int PercentComplete {
            get {
                // Truncates to a whole number, for example 250 of 1000 bytes gives 25.
                return (int)(((double)_bytesTransferred / _transfer.Size) * 100);
            }
        }

        public long BytesTransferred {
            get {
                return _bytesTransferred;
            }
            set {
                _bytesTransferred = value;
                OnPropertyChanged("BytesTransferred");
                OnPropertyChanged("PercentComplete");
            }
        }

        /// <summary>
        /// Shares the _bytesTransferred field with BytesTransferred but raises only its own name,
        /// so setting it does not notify PercentComplete or BytesTransferred.
        /// </summary>
        public long BytesTransferredDisplay {
            get {
                return _bytesTransferred;
            }
            set {
                _bytesTransferred = value;
                OnPropertyChanged("BytesTransferredDisplay");
            }
        }

        public long BytesRecentlyTransferred {
            get {
                return _bytesRecentlyTransferred;
            }
            set {
                _bytesRecentlyTransferred = value;
                OnPropertyChanged("BytesRecentlyTransferred");
                OnPropertyChanged("PercentComplete");
            }
        }

        public DateTime LastResumedDateTime {
            get {
                return _lastResumedDateTime;
            }
            set {
                _lastResumedDateTime = value;
                OnPropertyChanged("LastResumedDateTime");
            }
        }

        public double TransferRate {
            get {
                return _transferRate;
            }
            set {
                _transferRate = value;
                OnPropertyChanged("TransferRate");
            }
        }

        public TimeSpan TimeRemaining {
            get {
                return _timeRemaining;
            }
            set {
                _timeRemaining = value;
                OnPropertyChanged("TimeRemaining");
            }
        }

        public bool PauseResumeVisibility {
            get {
                return DetailStatus == TransferDetailStatus.InProgress ;
            }
        }

        public bool CancelVisibility {
            get {
                return DetailStatus == TransferDetailStatus.InProgress || DetailStatus == TransferDetailStatus.Paused;
            }
        }

        /// <summary>
        /// Unlike PauseResumeVisibility and CancelVisibility, these button flags also require the
        /// server status to be "Incomplete".
        /// </summary>
        public bool PauseButtonIsVisible {
            get {
                return ((_transfer.Status == "Incomplete") && DetailStatus == TransferDetailStatus.InProgress);
            }
        }
        public bool ResumeButtonIsVisible {
            get {
                return ((_transfer.Status == "Incomplete") && DetailStatus == TransferDetailStatus.Paused);
            }
        }
        public bool CancelButtonIsVisible {
            get {
                return ((_transfer.Status == "Incomplete") && (DetailStatus == TransferDetailStatus.Paused || DetailStatus == TransferDetailStatus.InProgress));
            }
        }
        /// <summary>
        /// Same condition as canRemoveTransfer, so the Remove button and its command agree.
        /// </summary>
        public bool RemoveButtonIsVisible {
            get {
                return (DetailStatus != TransferDetailStatus.InProgress && DetailStatus != TransferDetailStatus.Finalizing && DetailStatus != TransferDetailStatus.Paused);
            }
        }

        /// <summary>
        /// Any of these three states counts as finished, including Expired and Suspended.
        /// </summary>
        public bool TransferCompleted {
            get {
                return (DetailStatus == TransferDetailStatus.Available || DetailStatus == TransferDetailStatus.Expired || DetailStatus == TransferDetailStatus.Suspended);
            }
        }

        public TransferDetailStatus DetailStatus {
            get {
                return _incompleteTransfer.DetailStatus;
            }
            set {
                _incompleteTransfer.DetailStatus = value;
                // A null property name tells WPF bindings that every property changed, so all the
                // flags and StatusText re-read the new status.
                OnPropertyChanged(null);
            }
        }

        public String StatusText {
            get {
                return Utils.GetDescription<TransferDetailStatus>(_incompleteTransfer.DetailStatus);
            }
        }

        public ICommand CancelTransferCommand {
            get {
                if (_cancelTransferCommand == null) {
                    _cancelTransferCommand = new RelayCommand(cancelTransfer, canCancelTransfer);
                }
                return _cancelTransferCommand;
            }
        }

        public ICommand PauseTransferCommand {
            get {
                if (_pauseTransferCommand == null) {
                    _pauseTransferCommand = new RelayCommand(pauseOrResumeTransfer, canPauseOrResumeTransfer);
                }
                return _pauseTransferCommand;
            }
        }
        
        public ICommand RemoveTransferCommand {
            get {
                if (_removeTransferCommand == null) {
                    // The item removed is the command parameter, while CanExecute ignores it and
                    // checks this instance's status.
                    _removeTransferCommand = new RelayCommand<TransferDetailViewModel>(
                        x => removeTransfer(x),
                        x => canRemoveTransfer());
                }
                return _removeTransferCommand;
            }
        }

        public QueuedTransferDetailViewModel(IncompleteTransfer incompleteTransfer, ServerTransfer serverTransfer)
            : base(serverTransfer) {
            // Starts from the bytes of files the server already marks "Complete", for example
            // files of 300 and 700 bytes with only the first complete start at 300.
            _bytesTransferred = serverTransfer.Files.Where(x => x.Status == "Complete").Sum(x => x.Size);

            _bytesRecentlyTransferred = 0;
            _transferRate = 0;
            _timeRemaining = new TimeSpan();
            _incompleteTransfer = incompleteTransfer;
        }

        public QueuedTransferDetailViewModel(LocalTransfer localTransfer)
            : this(localTransfer.IncompleteTransfer, localTransfer.ServerTransfer) { }

        /// <summary>
        /// Pairs the server transfer with a newly created local record.
        /// </summary>
        public QueuedTransferDetailViewModel(ServerTransfer t) : this(new IncompleteTransfer(), t) { }

        private void cancelTransfer() {
            MainViewModel.Instance.QueuedTransferListViewModel.CollectionView.MoveCurrentTo(this);
            if (MessageBox.Show("Are you sure you want to cancel the transfer?", "Cancel Transfer", MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No) == MessageBoxResult.Yes) {
                Action cancel = new Action(doCancelTransfer);
                // Delegate BeginInvoke runs the API call on the thread pool, so the UI thread does
                // not wait for it.
                cancel.BeginInvoke(null, null);
            }
        }

        private void doCancelTransfer() {            
            var client = ApiClientFactory.GetApiWrapper();
            // When any detail comes back, the local record is removed and saved even if the
            // reported status is not "Cancelled", but only that status sets Canceled.
            var detail = client.CancelTransfer(_transfer.Id).Response;
            if (detail != null) {
                if (detail.TransferStatus == "Cancelled") {
                    DetailStatus = TransferDetailStatus.Canceled;
                }
                var incompleteTransfer = Profile.Instance.Data.IncompleteTransfers.Find(t => t.Id == _transfer.Id);
                if (incompleteTransfer != null) {
                    Profile.Instance.Data.IncompleteTransfers.Remove(incompleteTransfer);
                    Profile.Instance.Data.Save();
                }
                // The collection view is refreshed through the application dispatcher.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                    MainViewModel.Instance.QueuedTransferListViewModel.CollectionView.Refresh();
                }));
            }
        }

        private bool canCancelTransfer() {
            return DetailStatus == TransferDetailStatus.InProgress || DetailStatus == TransferDetailStatus.Paused;
        }

        private void pauseOrResumeTransfer() {
            MainViewModel.Instance.QueuedTransferListViewModel.CollectionView.MoveCurrentTo(this);
            // States other than InProgress and Paused leave DetailStatus unchanged, though it is
            // still copied and saved below.
            switch (DetailStatus) {
                case TransferDetailStatus.InProgress:
                    // Pausing only sets DetailStatus; nothing else is called here.
                    DetailStatus = TransferDetailStatus.Paused;
                    break;
                case TransferDetailStatus.Paused:
                    DetailStatus = TransferDetailStatus.InProgress;
                    var incompleteTransfer = Profile.Instance.Data.IncompleteTransfers.Find(it => it.Id == _transfer.Id);
                    if (incompleteTransfer != null) {
                        ResumeTransferDelegate rtd = new ResumeTransferDelegate(incompleteTransfer.DoTransfer);
                        // Resuming starts DoTransfer on the thread pool and passes this view model
                        // to it.
                        rtd.BeginInvoke(this, null, null);
                    } else {
                        Console.WriteLine("how can we not get the incomplete transfer");
                    }
                    
                    break;
            }

            // Copying the status into the persisted record keeps the paused or running state in
            // the saved profile data.
            var transfer = Profile.Instance.Data.IncompleteTransfers.Find(t => t.Id == _transfer.Id);
            if (transfer != null) {
                transfer.DetailStatus = DetailStatus;
                Profile.Instance.Data.Save();
            }
        }

        delegate void ResumeTransferDelegate(QueuedTransferDetailViewModel tdvm);

        private bool canPauseOrResumeTransfer() {
            // Allows pause or resume in every state except Available and Failed.
            return (DetailStatus != TransferDetailStatus.Available && DetailStatus != TransferDetailStatus.Failed);
        }

        private void removeTransfer(TransferDetailViewModel transfer) {
            MainViewModel.Instance.QueuedTransferListViewModel.Transfers.Remove(transfer);
            MainViewModel.Instance.QueuedTransferListViewModel.CollectionView.Refresh();
            // RemoveAll drops every saved record with the same Id, not just the first.
            Profile.Instance.Data.IncompleteTransfers.RemoveAll(x => x.Id == transfer.Id);
            Profile.Instance.Data.Save();
        }

        private bool canRemoveTransfer() {
            return DetailStatus != TransferDetailStatus.InProgress && DetailStatus != TransferDetailStatus.Finalizing && DetailStatus != TransferDetailStatus.Paused;
        }

        /// <summary>
        /// Files must have at least as many entries as fileQueue, in the same order, because each
        /// queued file takes the Id and upload URL of the server file at the same index.
        /// </summary>
        public void DoInitNewTransfer(List<IncompleteTransferFile> fileQueue, bool sendAsMe, Window window, S3Settings s3Settings = null) {
            var it = new IncompleteTransfer(Id, fileQueue, sendAsMe) { S3Settings = s3Settings };
            
            DetailStatus = TransferDetailStatus.InProgress;
            BytesTransferred = 0;
            // Size is rebuilt from the queue, for example queued files of 100 and 400 bytes give
            // 500.
            Size = 0;
            BytesRecentlyTransferred = 0;
            TimeRemaining = new TimeSpan(0, 0, 0);
            TransferRate = 0;
            CreatedDateTime = DateTime.Now;

            int i = 0;
            foreach (var itf in fileQueue) {
                if (itf.TypeStorage == FileLocation.IsolatedStorage) {
                    // Only zipped folders, staged in isolated storage, are moved into the
                    // transfer's folder there; plain files are uploaded from their path.
                    IncompleteTransfer.iso.MoveTransferFile(it.Id, itf.Name);
                }

                Size += itf.Size;
                itf.IsStarted = false;
                // Each file is reset to unstarted with Start at 0, so the upload begins from its
                // first byte.
                itf.Status = "Incomplete";//don't localize this, the server depends upon it
                itf.Id = this.Files[i].Id;
                itf.ApiUploadURL = this.Files[i].ApiUploadUrl;
                itf.Start = 0;
                i++;
            }

            // The record is saved before the upload starts, so the pause, resume and cancel
            // commands can find it by Id.
            Profile.Instance.Data.IncompleteTransfers.Add(it);
            Profile.Instance.Data.Save();

            // The window is closed, the tab at index 1 selected, the first queued item made
            // current and the main window activated, all in one dispatcher call.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                if (window != null) {
                    window.Close();
                }
                var mw = (MainWindow)Application.Current.MainWindow;
                mw.tabControlTransfers.SelectedItem = mw.tabControlTransfers.Items[1];
                MainViewModel.Instance.QueuedTransferListViewModel.CollectionView.MoveCurrentToFirst();
                mw.Activate();
            }));

            // The taskbar timer is started only if it exists and is not already running.
            if (MainViewModel.Instance.TaskbarTimer != null && !MainViewModel.Instance.TaskbarTimer.IsEnabled) {
                MainViewModel.Instance.TaskbarTimer.Start();
            }
            
            // DoTransfer is called directly on the calling thread, after the record is saved and
            // the UI work is posted.
            it.DoTransfer(this);
        }
    }
}
