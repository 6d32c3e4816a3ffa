/*
 * Code-behind for the received transfer list; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class ReceivedTransferListView : UserControl
    {
        public ReceivedTransferListView()
        {
            InitializeComponent();
        }
    }
}
