/*
 * Sorts a transfer list when a grid column header is clicked. The first click on a header sorts
 * ascending, and each further click on the same header reverses the direction. The header text
 * goes through the HeaderConversion delegate. A null result stops the click with no change to the
 * sort or arrows. An arrow template goes on the clicked header and the arrow is removed from the
 * header clicked before. The last header and direction are kept between clicks.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Telrino.TBF.ApiClient.Models;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class SortableTransferListViewModel : TransferListViewModel
    {
        private const string HEADER_TEMPLATE_UP = "HeaderTemplateArrowUp";
        private const string HEADER_TEMPLATE_DOWN = "HeaderTemplateArrowDown";

        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;
        /// <summary>
        /// Subclasses must set this before any header click, because the handler calls it with no
        /// null check.
        /// </summary>
        protected Func<string, string> HeaderConversion { get; set; }

        public void GridViewColumnHeaderClickedHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            // Padding headers belong to the filler area right of the last column, so clicks there
            // are ignored.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // For example, clicking "Size" gives Ascending; clicking it again gives
                // Descending; clicking "Files" then starts again at Ascending.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                string header = headerClicked.Column.Header as string;
                header = HeaderConversion(header);

                if (header == null)
                    return;
                applySort(header, direction);

                string templateName;

                if (direction == ListSortDirection.Ascending)
                {
                    templateName = HEADER_TEMPLATE_UP;
                }
                else
                {
                    templateName = HEADER_TEMPLATE_DOWN;
                }

                Views.MainWindow mainWindow = (Views.MainWindow)System.Windows.Application.Current.MainWindow;
                // The arrow templates are always looked up through the main window's
                // SentTransferListView resources, whichever list raised the click; if none is
                // found, the header keeps its current template.
                var template = mainWindow.SentTransferListView.TryFindResource(templateName) as System.Windows.DataTemplate;

                if (template != null)
                {

                    headerClicked.Column.HeaderTemplate = template;
                }

                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    // Only one header shows an arrow at a time.
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }
                
                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }   
        }

        protected void applySort(string sortBy, System.ComponentModel.ListSortDirection direction)
        {
            // Clearing and adding inside DeferRefresh gives one re-sort with a single sort key.
            using (_collectionView.DeferRefresh())
            {
                _collectionView.SortDescriptions.Clear();
                _collectionView.SortDescriptions.Add(new SortDescription(sortBy, direction));
            }
        }
    }
}
