/*
 * Code-behind for the sent transfer list; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class SentTransferListView : UserControl
    {
        public SentTransferListView()
        {
            InitializeComponent();
        }
    }
}
