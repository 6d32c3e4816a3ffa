/*
 * Provides a sent-transfer view model with expire and delete commands built lazily on first read,
 * whose CanExecute checks read the server transfer's status and ShowInHistory. Each action first
 * selects this item in the sent list and asks a Yes/No question that defaults to No. Only after a
 * Yes is the API called on a worker task. Expire updates Status and the profile's storage totals
 * from the reply. Delete hides the transfer on the server, then updates ShowInHistory and
 * refreshes the sent list back on the calling context.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.Views;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient;

namespace Telrino.TBF.WinClientWPF.ViewModels {
    public class ManageableTransferDetailViewModel : TransferDetailViewModel {
        private ICommand _expireTransferCommand;
        private ICommand _deleteTransferCommand;

        public ICommand ExpireTransferCommand {
            get {
                if (_expireTransferCommand == null) {
                    // Executable only while the server status is exactly "Available".
                    _expireTransferCommand = new RelayCommand((() => expireTransfer()), (() => canExpireTransfer()));
                }
                return _expireTransferCommand;
            }
        }

        public ICommand DeleteTransferCommand {
            get {
                if (_deleteTransferCommand == null) {
                    _deleteTransferCommand = new RelayCommand((() => deleteTransfer()), (() => canDeleteTransfer()));
                }
                return _deleteTransferCommand;
            }
        }

        public ManageableTransferDetailViewModel(ServerTransfer transfer)
            : base(transfer) {
        }

        protected void expireTransfer() {
            // Moving the current item first makes the row being asked about the selected one.
            MainViewModel.Instance.SentTransferListViewModel.CollectionView.MoveCurrentTo(this);
            if (MessageBox.Show("Are you sure you want to expire this transfer?", "Expire Transfer", MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No) == MessageBoxResult.Yes) {
                // The task is not awaited, so the method returns as soon as the API call is
                // queued.
                Task.Factory.StartNew(() => {
                    var client = ApiClientFactory.GetApiWrapper();
                    var detail = client.ExpireTransfer(_transfer.Id).Response;
                    if (detail != null) {
                        Status = detail.TransferStatus;
                        // Storage moves only on an "Expired" reply, for example a 500-byte
                        // transfer turns used 2000 into 1500 and adds 500 to free, while any other
                        // reply only updates Status.
                        if (detail.TransferStatus == "Expired") {
                            _transfer.Status = "Expired";
                            Profile.Instance.StorageFree += detail.Size;
                            Profile.Instance.StorageUsed -= detail.Size;
                        }
                    }
                });
            }
        }

        protected virtual bool canExpireTransfer() {
            return _transfer.Status == "Available";
        }

        protected void deleteTransfer() {
            MainViewModel.Instance.SentTransferListViewModel.CollectionView.MoveCurrentTo(this);
            if (MessageBox.Show("Are you sure you want to delete this transfer?", "Delete Transfer", MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No) == MessageBoxResult.Yes) {
                // The API call runs on the thread pool and its response is handed to the
                // continuation below.
                Task.Factory.StartNew(() => {
                    var client = ApiClientFactory.GetApiWrapper();
                    return client.HideTransfer(_transfer.Id);
                }).ContinueWith(t => {
                    var response = t.Result;
                    if (response.Success) {
                        var detail = response.Response;
                        if (detail != null) {
                            ShowInHistory = detail.ShowInHistory;
                            // The refresh makes the list re-evaluate this item with its new
                            // ShowInHistory value.
                            MainViewModel.Instance.SentTransferListViewModel.CollectionView.Refresh();
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        protected virtual bool canDeleteTransfer() {
            // Once the transfer is hidden, the delete command is disabled.
            return _transfer.ShowInHistory;
        }
    }
}
