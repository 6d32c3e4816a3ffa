/*
 * Shows received transfers in a sortable list, either from the profile's stored received transfers
 * or by asking the web API again. The constructor supplies the header-to-property mapping the base
 * class uses on header clicks. It also sets a filter and a default sort, newest first. Each load
 * clears the list, rebuilds one detail view model per transfer and selects the first item.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Models;
using System.Windows.Input;
using AutoMapper;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class ReceivedTransferListViewModel : SortableTransferListViewModel
    {
        public ReceivedTransferListViewModel()
        {
            // Turns column header text into the property name to sort on, for example "Sent"
            // becomes "CreatedDateTime"; any other header yields null, which the base click
            // handler treats as not sortable.
            HeaderConversion = (header) =>
            {
                string sortOn = null;
                switch (header)
                {
                    case "Name":
                        sortOn = "Title";
                        break;
                    case "Files":
                        sortOn = "FileCount";
                        break;
                    case "Size":
                        sortOn = "Size";
                        break;
                    case "Expires":
                        sortOn = "ExpirationDate";
                        break;
                    case "Sent":
                        sortOn = "CreatedDateTime";
                        break;
                    case "Sent To":
                        sortOn = "SentTo";
                        break;
                    case "Sent By":
                        sortOn = "SentBy";
                        break;
                    default:
                        sortOn = null;
                        break;
                }

                return sortOn;
            };

            // Filter and sort changes inside this block cause one refresh when it ends, not one
            // per change.
            using (_collectionView.DeferRefresh())
            {
                _collectionView.Filter = (item) =>
                {
                    // Each item in the view is cast to TransferDetailViewModel, so the list must
                    // hold only that type or its subclasses.
                    TransferDetailViewModel transferVM = (TransferDetailViewModel)item;
                    return transferVM.ShowInHistory;
                };

                _collectionView.SortDescriptions.Clear();
                // Default order is newest first. It stays until a header click replaces it through
                // applySort.
                _collectionView.SortDescriptions.Add(new System.ComponentModel.SortDescription("CreatedDateTime", ListSortDirection.Descending));
            }
        }

        private ICommand _refreshTransferListCommand;
        public ICommand RefreshTransferListCommand
        {
            get
            {
                if (_refreshTransferListCommand == null)
                {
                    // Created on first access and then reused; the command can always execute.
                    _refreshTransferListCommand = new RelayCommand(refreshTransferList, () => true);
                }

                return _refreshTransferListCommand;
            }
        }

        public void LoadTransfers()
        {
            // Reads only the profile's stored transfers and makes no network call; the existing
            // items are dropped first.
            Transfers.Clear();

            foreach (var transfer in Profile.Instance.ReceivedTransfers)
            {
                Transfers.Add(new ReceivedTransferDetailViewModel(transfer));
            }

            _collectionView.MoveCurrentToFirst();
        }

        private void refreshTransferList()
        {
            // The API call runs on a thread-pool task so the caller's thread is not blocked while
            // waiting for the server.
            var apiGetTask = Task.Factory.StartNew(() =>
            {
                TbfApiWrapper apiWrapper = ApiClientFactory.GetApiWrapper();

                return apiWrapper.GetReceivedTransfers();
            });

            // The continuation runs on the synchronization context captured when
            // refreshTransferList is called, so the Transfers changes happen on that context; call
            // it from the UI thread.
            apiGetTask.ContinueWith((t) => {
                var apiResult = t.Result;

                // If the call does not succeed, the current list is left as it was.
                if (apiResult.Success)
                {
                    Transfers.Clear();

                    foreach (var transfer in apiResult.Response)
                    {
                        // Each API response item is mapped to ServerTransfer with AutoMapper
                        // before being wrapped.
                        Transfers.Add(new ReceivedTransferDetailViewModel(Mapper.Map<ServerTransfer>(transfer)));
                    }

                    _collectionView.MoveCurrentToFirst();
                    
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
