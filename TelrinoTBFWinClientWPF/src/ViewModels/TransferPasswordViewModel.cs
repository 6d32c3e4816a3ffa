/*
 * Holds what a password prompt for a transfer needs: the transfer name, the password entered and
 * an error message. The name and the error message raise change notifications for binding. The
 * download command marks the owning window's dialog result as true and then closes.
 */
using System.Security;
using System.Windows.Input;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.Views;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class TransferPasswordViewModel : WorkspaceViewModel
    {
        public TransferPasswordViewModel()
        {
            // Starts empty rather than null so a bound error text shows nothing at first.
            _errorMessage = string.Empty;
        }

        private string _transferName;
        public string TransferName
        {
            get
            {
                return _transferName;
            }
            set
            {
                _transferName = value;
                OnPropertyChanged("TransferName");
            }
        }

        private SecureString _transferPassword;
        public SecureString TransferPassword
        {
            get
            {
                return _transferPassword;
            }
            set
            {
                // No change notification is raised, so the view must write the password here and
                // cannot expect updates to flow back to it.
                _transferPassword = value;
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Must be set before DownloadCommand runs, or downloadTransfer will fail on a null window.
        /// </summary>
        public TransferPasswordWindow Window { get; set; }

        private ICommand _downloadCommand;
        public ICommand DownloadCommand
        {
            get
            {
                if (_downloadCommand == null)
                {
                    _downloadCommand = new RelayCommand(downloadTransfer, () => true);
                }

                return _downloadCommand;
            }
        }

        private void downloadTransfer()
        {
            // Setting DialogResult to true makes ShowDialog return true; WPF allows this only on a
            // window opened with ShowDialog.
            Window.DialogResult = true;
            Close();
        }
    }
}
