/*
 * Shows one sent transfer through the base detail view model. It exposes the transfer's recipients
 * and SentTo, and opens a modal window to add recipients. The constructor gives the transfer a
 * recipient collection if it has none, so Recipients is not null once the view model is built.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.Views;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// A transfer the user sent, with its recipients.
    /// </summary>
    public class SentTransferDetailViewModel : ManageableTransferDetailViewModel
    {
        private ICommand _addRecipientsCommand;

        public SentTransferDetailViewModel(ServerTransfer transfer) : base(transfer)
        {
            // The collection is stored on the transfer itself, so Recipients reads it back and a
            // transfer mapped without recipients still binds to an empty list.
            if (_transfer.Recipients == null)
            {
                _transfer.Recipients = new ObservableCollection<ServerTransferRecipient>();
            }
        }

        public ObservableCollection<ServerTransferRecipient> Recipients
        {
            get { return _transfer.Recipients; }
        }

        public string SentTo
        {
            get { return _transfer.SentTo; }
        }

        /// <summary>
        /// Sent transfers are the user's own, so this returns true without checking.
        /// </summary>
        protected override bool OwnedByUser
        {
            get { return true; }
        }

        public ICommand AddRecipientsCommand
        {
            get
            {
                // Built once on first read; it can run only while the transfer's status is
                // "Available", and WPF re-checks that as input changes.
                return _addRecipientsCommand ?? (_addRecipientsCommand = new RelayCommand(addRecipients, () => _transfer.Status == "Available"));
            }
        }

        private void addRecipients()
        {
            var window = new AddRecipientsWindow();
            var viewModel = new AddRecipientViewModel(this);
            // Close is wired before ShowDialog, because ShowDialog blocks until the window closes
            // and the view model must be able to close it from inside.
            viewModel.RequestClose += window.Close;
            window.DataContext = viewModel;
            window.Owner = Window.GetWindow(Application.Current.MainWindow);
            window.ShowDialog();
        }
    }
}
