/*
 * Code-behind for the queued transfer list; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class QueuedTransferListView : UserControl
    {
        public QueuedTransferListView()
        {
            InitializeComponent();
        }
    }
}
