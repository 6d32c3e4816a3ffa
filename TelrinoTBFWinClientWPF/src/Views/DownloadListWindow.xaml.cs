/*
 * Code-behind for the download list window; only loads its XAML.
 */
using System.Windows;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class DownloadListWindow : Window
    {
        public DownloadListWindow()
        {
            InitializeComponent();
        }
    }
}
