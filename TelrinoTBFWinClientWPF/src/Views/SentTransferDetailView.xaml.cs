/*
 * Code-behind for sent transfer details; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class SentTransferDetailView : UserControl
    {
        public SentTransferDetailView()
        {
            InitializeComponent();
        }
    }
}
