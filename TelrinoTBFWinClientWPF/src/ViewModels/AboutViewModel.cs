/*
 * Backs the About workspace by exposing the running assembly's version number and a command that
 * opens the website address held in WebsiteUrl. The version is read once when the object is built.
 * The command is created on first access, is always enabled, and only acts when WebsiteUrl is an
 * absolute http, https or ftp address.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;

#endregion

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class AboutViewModel : WorkspaceViewModel
    {
        private string _versionNumber;
        private ICommand _navigateWebsitePageCommand;

        public AboutViewModel()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Version assemblyVersion = assembly.GetName().Version;

            _versionNumber = assemblyVersion.ToString();
        }

        public Uri WebsiteUrl { get; set; }

        public string VersionNumber
        {
            get { return _versionNumber; }
        }

        public ICommand NavigateWebsitePageCommand
        {
            get
            {
                if (_navigateWebsitePageCommand == null)
                {
                    _navigateWebsitePageCommand = new RelayCommand(() => navigateToWeb(), () => true);
                }

                return _navigateWebsitePageCommand;
            }
        }

        private void navigateToWeb()
        {
            try
            {
                //would need stronger validation to be rid of low level warnings of using a Uri to navigate
                string url = WebsiteUrl.ToString();
                // A relative address throws here, and so does a null WebsiteUrl on the line above;
                // the empty catch absorbs both, so the command then does nothing.
                var uri = new Uri(url, UriKind.Absolute);
                if (uri.Scheme == Uri.UriSchemeHttp ||
                    uri.Scheme == Uri.UriSchemeHttps ||
                    uri.Scheme == Uri.UriSchemeFtp)
                {
                    Process.Start(new ProcessStartInfo(url));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
