/*
 * Code-behind for received transfer details; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class ReceivedTransferDetailView : UserControl
    {
        public ReceivedTransferDetailView()
        {
            InitializeComponent();
        }
    }
}
