using System;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// A view model that can ask its window to close; the window subscribes its Close to
    /// RequestClose.
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        public event Action RequestClose;

        public void Close()
        {
            Action handler = RequestClose;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
