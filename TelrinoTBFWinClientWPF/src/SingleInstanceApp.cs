using System;
using System.Linq;
using System.Windows.Threading;
using Microsoft.VisualBasic.ApplicationServices;
using Telrino.TBF.WinClientWPF.ViewModels;

namespace Telrino.TBF.WinClientWPF
{
    /// <summary>
    /// The program's start: the first launch runs App; a later launch hands its arguments to
    /// the running one and ends.
    /// </summary>
    public class SingleInstanceApp : WindowsFormsApplicationBase
    {
        private App _app;

        public SingleInstanceApp()
        {
            IsSingleInstance = true;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            new SingleInstanceApp().Run(args);
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            _app = new App();
            _app.InitializeComponent();
            _app.Run();
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            var args = eventArgs.CommandLine.ToArray();
            _app.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => HandleArguments(_app, args)));
        }

        /// <summary>
        /// Brings the running client forward; file paths, or "/newtransfer", open a new transfer.
        /// Before login the paths wait in the profile, as at the first launch.
        /// </summary>
        private static void HandleArguments(App app, string[] args)
        {
            app.Activate();
            var files = args.Where(a => !a.StartsWith("/") && !a.StartsWith("-")).ToArray();
            var mainViewModel = MainViewModel.Instance;
            if (!mainViewModel.LoggedIn)
            {
                Profile.Instance.FilePaths.AddRange(files);
            }
            else if (files.Length > 0)
            {
                mainViewModel.HandleFiles(files);
            }
            else if (args.Any(a => a.Equals("/newtransfer", StringComparison.OrdinalIgnoreCase)))
            {
                mainViewModel.InitNewTransfer();
            }
        }
    }
}
