/*
 * Keeps queued transfers sorted newest first, builds their view models from the profile, and
 * restarts interrupted transfers in the background. LoadTransfers must run before ResumeTransfers,
 * because resuming matches each incomplete transfer by Id against the items already in Transfers
 * and skips any transfer without a match.
 */
#region Using Directives

using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

#endregion

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class QueuedTransferListViewModel : TransferListViewModel
    {
        private ICommand _removeTransferCommand;

        public ICommand RemoveTransferCommand
        {
            get
            {
                if (_removeTransferCommand == null)
                {
                    // Created once, on first read. The can-execute check reads
                    // RemoveButtonIsVisible on the item passed as the parameter, so the command is
                    // enabled exactly when that item's remove button is visible.
                    _removeTransferCommand = new RelayCommand<QueuedTransferDetailViewModel>(
                        x => { removeTransfer(x); },
                        x => x.RemoveButtonIsVisible);
                }
                return _removeTransferCommand;
            }
        }

        public QueuedTransferListViewModel()
        {
            // The base constructor has already created _collectionView. DeferRefresh folds the
            // clear and the add into a single refresh when the block ends.
            using (_collectionView.DeferRefresh())
            {
                _collectionView.SortDescriptions.Clear();
                _collectionView.SortDescriptions.Add(new SortDescription("CreatedDateTime", ListSortDirection.Descending));
            }
        }

        public void Init()
        {
            // Does nothing when there is no timer or it is already running, so repeated calls are
            // harmless.
            if (MainViewModel.Instance.TaskbarTimer != null && !MainViewModel.Instance.TaskbarTimer.IsEnabled)
            {
                MainViewModel.Instance.TaskbarTimer.Start();
            }
        }

        public void LoadTransfers()
        {
            Transfers.Clear();

            foreach (var transfer in Profile.Instance.QueuedTransfers)
            {
                Transfers.Add(new QueuedTransferDetailViewModel(transfer));
            }
        }

        public void ResumeTransfers()
        {
            //Getting the incomplete transfers(transfers that were in process before the application was closed)
            if (Profile.Instance.Data.IncompleteTransfers != null)
            {
                // The cast assumes every item is a QueuedTransferDetailViewModel, as LoadTransfers
                // creates them. Copying the items to a List makes Find available.
                var queuedTransferDetailViewModels = Transfers.Cast<QueuedTransferDetailViewModel>().ToList();

                //Foreach of the transfers, get the transfer
                foreach (var transfer in Profile.Instance.Data.IncompleteTransfers)
                {
                    //Find the corresponding QueuedTransferDetailViewModel
                    var queuedTransferDetailViewModel = queuedTransferDetailViewModels.Find(x => x.Id == transfer.Id);

                    //Once found, execute the transfer
                    if (queuedTransferDetailViewModel != null)
                    {
                        // Each matched transfer runs on its own thread-pool task and is not
                        // awaited, so this method returns before any transfer finishes.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            transfer.DoTransfer(queuedTransferDetailViewModel);
                        });
                    }
                }
            }
        }

        private void removeTransfer(QueuedTransferDetailViewModel vm)
        {
            System.Console.WriteLine("REMOVE THIS TRANSFER!!");
        }
    }

}
