/*
 * Presents a received transfer. The sender shows as "Upload Widget" for Dropbox-type transfers,
 * and the recipient shows as "You" when it matches the profile email ignoring case. Expire and
 * delete commands are also exposed. Both commands and both overridden can-checks are limited to
 * Dropbox-type transfers, which narrows the checks inherited from
 * ManageableTransferDetailViewModel.
 */
#region Using Directives

using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Models;
using System;
using System.Windows.Input;

#endregion

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class ReceivedTransferDetailViewModel : ManageableTransferDetailViewModel
    {
        private ICommand _expireTransferCommand;
        private ICommand _deleteTransferCommand;

        public string SentBy
        {
            get
            {
                if (_transfer.Type == TransferType.Dropbox)
                {
                    return "Upload Widget";
                }

                return _transfer.SenderName;
            }
            set
            {
                // The setter stores nothing. Assigning any value only tells bindings to re-read
                // the computed getter.
                OnPropertyChanged("SentBy");
            }
        }

        public string SentTo
        {
            get
            {
                // A recipient that differs from the profile email only in letter case still shows
                // as "You".
                if (_transfer.SentTo.Equals(Profile.Instance.Email, StringComparison.OrdinalIgnoreCase))
                {
                    return "You";
                }

                return _transfer.SentTo;
            }
            set
            {
                OnPropertyChanged("SentTo");
            }
        }

        public bool ExpireButtonIsVisible
        {
            // True only for Dropbox-type transfers whose Status is exactly "Available", and the
            // string comparison is case-sensitive.
            get => _transfer.Status == "Available" && _transfer.Type == TransferType.Dropbox;
        }

        public bool DeleteButtonIsVisible
        {
            get => _transfer.ShowInHistory && _transfer.Type == TransferType.Dropbox;
        }

        public ICommand ExpireTransferCommand
        {
            get
            {
                if (_expireTransferCommand == null)
                {
                    // Built once. The second delegate is the can-execute check, so the command is
                    // enabled exactly when the expire button is visible.
                    _expireTransferCommand = new RelayCommand(
                        () => expireTransfer(),
                        () => ExpireButtonIsVisible);
                }
                return _expireTransferCommand;
            }
        }

        public ICommand DeleteTransferCommand
        {
            get
            {
                if (_deleteTransferCommand == null)
                {
                    // Same pattern as the expire command, tied to DeleteButtonIsVisible.
                    _deleteTransferCommand = new RelayCommand(
                        () => deleteTransfer(),
                        () => DeleteButtonIsVisible);
                }
                return _deleteTransferCommand;
            }
        }

        public ReceivedTransferDetailViewModel(ServerTransfer transfer): base(transfer)
        {
        }        

        protected override bool canExpireTransfer()
        {
            // For a non-Dropbox transfer the check short-circuits, so the base check is never
            // called.
            return _transfer.Type == TransferType.Dropbox && base.canExpireTransfer();
        }

        protected override bool canDeleteTransfer()
        {
            return _transfer.Type == TransferType.Dropbox && base.canDeleteTransfer();
        }
            
    }
}
