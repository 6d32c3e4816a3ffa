/*
 * Code-behind for the download list control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class DownloadListView : UserControl
    {
        public DownloadListView()
        {
            InitializeComponent();
        }
    }
}
