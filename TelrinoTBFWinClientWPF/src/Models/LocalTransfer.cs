namespace Telrino.TBF.WinClientWPF.Models
{
    /// <summary>
    /// A transfer whose upload was saved unfinished, with the service's view of it.
    /// </summary>
    public class LocalTransfer
    {
        public IncompleteTransfer IncompleteTransfer { get; private set; }
        public ServerTransfer ServerTransfer { get; private set; }

        public LocalTransfer(IncompleteTransfer incompleteTransfer, ServerTransfer serverTransfer)
        {
            IncompleteTransfer = incompleteTransfer;
            ServerTransfer = serverTransfer;
        }
    }
}
