/*
 * Base list view model. It holds transfer items in an ObservableCollection and exposes that
 * collection's default WPF view, which derived lists sort and this class filters by a search
 * query. The view's current item is surfaced as SelectedTransfer, with a change notification
 * raised whenever the current item moves. Setting SearchQuery rebuilds the filter; until the first
 * assignment no filter is set.
 */
#region Using Directives

using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

#endregion

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class TransferListViewModel : ViewModelBase
    {
        private string _searchQuery;
        protected ListCollectionView _collectionView;

        public string SearchQuery
        {
            get => _searchQuery;

            set
            {
                _searchQuery = value;

                // Assigning a new Filter makes the view re-run it over every item. Each query
                // change therefore refreshes the visible list before bindings are told of the new
                // query.
                applyFilter();

                OnPropertyChanged(nameof(SearchQuery));
            }
        }

        public ObservableCollection<TransferDetailViewModel> Transfers { get; protected set; }

        public ListCollectionView CollectionView
        {
            get => _collectionView;
        }

        public TransferDetailViewModel SelectedTransfer
        {
            get => _collectionView.CurrentItem as TransferDetailViewModel;
        }

        public TransferListViewModel()
        {
            _searchQuery = string.Empty;

            this.Transfers = new ObservableCollection<TransferDetailViewModel>();
            // GetDefaultView returns the one view shared by every binding to this same collection.
            // For an ObservableCollection that view is a ListCollectionView; the check below
            // guards the as-cast.
            _collectionView = CollectionViewSource.GetDefaultView(this.Transfers) as ListCollectionView;

            if (_collectionView == null)
            {
                throw new System.NullReferenceException(nameof(_collectionView));
            }

            // Without this handler, selection changes in the view would not reach bindings on
            // SelectedTransfer.
            _collectionView.CurrentChanged += OnCollectionViewCurrentChanged;
        }

        private void OnCollectionViewCurrentChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged("SelectedTransfer");
        }

        protected override void OnDispose()
        {
            this.Transfers.Clear();
        }

        private void applyFilter()
        {
            _collectionView.Filter = item =>
            {
                var transfer = (TransferDetailViewModel)item;

                // Hidden (deleted) transfers stay out. An empty query keeps every other item;
                // otherwise a case-insensitive substring of the title or of any file name matches,
                // e.g. "rep" matches "Q3 Report.pdf".
                return transfer.ShowInHistory && (SearchQuery == string.Empty
                || transfer.Title.IndexOf(SearchQuery, System.StringComparison.OrdinalIgnoreCase) >= 0
                || transfer.Files.ToList().Exists(f => f.Name.IndexOf(_searchQuery, System.StringComparison.OrdinalIgnoreCase) >= 0));
            };
        }
    }
}
