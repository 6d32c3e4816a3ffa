using System.Collections.ObjectModel;
using Telrino.TBF.WinClientWPF.Models;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// A transfer the user sent, with its recipients.
    /// </summary>
    public class SentTransferDetailViewModel : ManageableTransferDetailViewModel
    {
        public SentTransferDetailViewModel(ServerTransfer transfer) : base(transfer)
        {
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
    }
}
