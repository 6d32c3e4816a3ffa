/*
 * Keeps the user's sent transfers for a sortable grid. The constructor maps column headers to row
 * properties and sets the view's filter and newest-first sort. LoadTransfers fills the rows from
 * the profile's cached sent transfers, and the refresh command fetches them from the service
 * instead. Both paths clear the inherited Transfers collection, add one
 * SentTransferDetailViewModel per transfer, and make the first row in view order current.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Telrino.TBF.ApiClient;
using Telrino.TBF.WinClientWPF.Models;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// Sent transfers, filtered to ShowInHistory items and shown newest first by default.
    /// </summary>
    public class SentTransferListViewModel : SortableTransferListViewModel
    {
        public SentTransferListViewModel()
        {
            // Header text maps to the property each row sorts on; unknown headers do not sort.
            HeaderConversion = (header) =>
            {
                switch (header)
                {
                    case "Name":
                        return "Title";
                    case "Files":
                        return "FileCount";
                    case "Size":
                        return "Size";
                    case "Expires":
                        return "ExpirationDate";
                    case "Sent":
                        return "CreatedDateTime";
                    case "Sent To":
                        return "SentTo";
                    default:
                        return null;
                }
            };

            // DeferRefresh holds back re-filtering and re-sorting until the using block ends, so
            // the view is rebuilt once instead of after each of the three changes.
            using (_collectionView.DeferRefresh())
            {
                _collectionView.Filter = (item) => ((TransferDetailViewModel)item).ShowInHistory;
                // Clearing first leaves CreatedDateTime descending as the only sort key, whatever
                // sort was set before.
                _collectionView.SortDescriptions.Clear();
                _collectionView.SortDescriptions.Add(new SortDescription("CreatedDateTime", ListSortDirection.Descending));
            }
        }

        private ICommand _refreshTransferListCommand;
        public ICommand RefreshTransferListCommand
        {
            get
            {
                if (_refreshTransferListCommand == null)
                {
                    _refreshTransferListCommand = new RelayCommand(refreshTransferList, () => true);
                }

                return _refreshTransferListCommand;
            }
        }

        public void LoadTransfers()
        {
            Transfers.Clear();

            foreach (var transfer in Profile.Instance.SentTransfers)
            {
                Transfers.Add(new SentTransferDetailViewModel(transfer));
            }

            // The current item is taken in the view's filtered, sorted order, so it is the newest
            // transfer shown, not the first one added.
            _collectionView.MoveCurrentToFirst();
        }

        /// <summary>
        /// Fetches the list off the UI thread and replaces it on the UI thread; transfers still
        /// uploading stay in the queued list.
        /// </summary>
        private void refreshTransferList()
        {
            // The service call runs on a thread-pool thread so the window stays responsive while
            // it waits.
            var apiGetTask = Task.Factory.StartNew(() => ApiClientFactory.GetApiWrapper().GetSentTransfers());

            // The continuation runs on the synchronization context captured here, the UI thread
            // when the command fires, so the bound Transfers collection is changed on that thread.
            apiGetTask.ContinueWith((t) =>
            {
                // Result rethrows a failure of the call, wrapped in an AggregateException; when
                // Success is false the list is left as it was.
                var apiResult = t.Result;
                if (apiResult.Success)
                {
                    Transfers.Clear();

                    foreach (var transfer in apiResult.Response)
                    {
                        if (transfer.TransferStatus != "Incomplete")
                        {
                            // AutoMapper's static Mapper turns each service item into a
                            // ServerTransfer, using mappings that must already be configured.
                            Transfers.Add(new SentTransferDetailViewModel(Mapper.Map<ServerTransfer>(transfer)));
                        }
                    }

                    _collectionView.MoveCurrentToFirst();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
