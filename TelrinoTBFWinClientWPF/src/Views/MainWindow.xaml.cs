using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using Telrino.TBF.WinClientWPF.Properties;
using Telrino.TBF.WinClientWPF.ViewModels;

namespace Telrino.TBF.WinClientWPF.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // A window handle without showing the window, so it can own dialogs while hidden in the
            // tray.
            new WindowInteropHelper(this).EnsureHandle();
        }

        /// <summary>
        /// Runs after each login: opens on the sent transfers.
        /// </summary>
        public void Init()
        {
            tabControlTransfers.SelectedIndex = 0;
        }

        /// <summary>
        /// With close-to-tray on and the tray icon shown, closing hides the window; otherwise it
        /// quits the client.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var viewModel = MainViewModel.Instance;
            if (Settings.Default.CloseToTray && Settings.Default.EnableNotificationAreaIcon)
            {
                e.Cancel = true;
                viewModel.HideCommand.Execute(null);
            }
            else
            {
                viewModel.QuitCommand.Execute(null);
            }
        }
    }
}
