/*
 * Checks a remote version XML and, when it names a version newer than the running assembly,
 * downloads that installer into the temp folder and starts it. CheckForUpdates starts the XML
 * download, and DownloadXmlComplete compares versions and fills _downloadUrl and
 * _localInstallerPath. Filling those enables DownloadAndInstallUpdateCommand, whose DownloadUpdate
 * call ends in DownloadUpdateComplete and then InstallUpdate. Both downloads report through
 * PercentComplete and Message, which a bound view can show. The install command can only run after
 * a check has found a newer version.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Input;

using Telrino.TBF.WinClientWPF.Views;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.ApiClient.Utilities;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class ApplicationUpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised by CloseWindowCommand; if no handler is attached, closing does nothing.
        /// </summary>
        public event Action RequestClose;

        /// <summary>
        /// Stays null until a check finds a newer version, which keeps
        /// DownloadAndInstallUpdateCommand disabled.
        /// </summary>
        private string _downloadUrl;
        /// <summary>
        /// Temp-folder target for the installer, set together with _downloadUrl and later run by
        /// InstallUpdate.
        /// </summary>
        private string _localInstallerPath;

        private ICommand _closeWindowCommand;
        private ICommand _downloadAndInstallUpdateCommand;
        private int _percentComplete;
        private string _message;

        public ApplicationUpdateWindow Window { get; set; }

        public ApplicationUpdateViewModel()
        {
            _message = "Checking for updates...";
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        public ICommand CloseWindowCommand
        {
            get
            {
                if (_closeWindowCommand == null)
                {
                    _closeWindowCommand = new RelayCommand(
                        () => closeWindow(),
                        () => true);
                }
                return _closeWindowCommand;
            }
        }

        public ICommand DownloadAndInstallUpdateCommand
        {
            get
            {
                if (_downloadAndInstallUpdateCommand == null)
                {
                    // CanExecute only checks _downloadUrl, so the Uri built here always comes from
                    // a version XML that DownloadXmlComplete has already accepted.
                    _downloadAndInstallUpdateCommand = new RelayCommand(
                        () => DownloadUpdate(new Uri(_downloadUrl), _localInstallerPath),
                        () => _downloadUrl != null);
                }
                return _downloadAndInstallUpdateCommand;
            }
        }

        public int PercentComplete
        {
            get
            {
                return _percentComplete;
            }
            set
            {
                _percentComplete = value;
                OnPropertyChanged("PercentComplete");
            }
        }

        public void CheckForUpdates(Uri versionsXmlUrl)
        {
            // Each call makes its own WebClient, and the result arrives later through the
            // completed and progress events rather than as a return value.
            var wc = new WebClient();
            wc.DownloadStringCompleted += DownloadXmlComplete;
            wc.DownloadProgressChanged += DownloadXmlProgress;

            try
            {
                wc.DownloadStringAsync(versionsXmlUrl);
            }
            catch (ArgumentNullException)
            {
                throw;
            }
            catch (WebException)
            {
                throw;
            }
        }

        public void DownloadUpdate(Uri remoteUrl, string localPath)
        {
            var wc = new WebClient();
            wc.DownloadFileCompleted += DownloadUpdateComplete;
            wc.DownloadProgressChanged += DownloadUpdateProgress;

            try
            {
                wc.DownloadFileAsync(remoteUrl, localPath);
            }
            catch (ArgumentNullException)
            {
                throw;
            }
            catch (WebException)
            {
                throw;
            }
            catch (InvalidOperationException)
            {
                throw;
            }
        }

        public void InstallUpdate()
        {
            // UseShellExecute has the shell open the downloaded path, and the app shuts down
            // straight after starting it, so the installer runs on its own.
            Process.Start(new ProcessStartInfo()
            {
                FileName = _localInstallerPath,
                Arguments = "/qb+",
                UseShellExecute = true
            });
            Application.Current.Shutdown();
        }

        private void DownloadXmlComplete(object sender, DownloadStringCompletedEventArgs e)
        {
            // Set to 100 before the error check, so the progress value ends full on both the
            // failure and success paths.
            PercentComplete = 100;

            if (e.Error != null)
            {
                Message = "Unable to check for updates: " + e.Error.Message;
                return;
            }

            // e.Result is read only after the error check, because reading Result on a failed
            // async operation throws.
            var versionInfo = SerializerUtil.DeserializeGeneric<VersionInfo>(e.Result);
            // Only a newer version offers its installer, which is downloaded into the temp folder.
            if (new Version(versionInfo.Version) > Assembly.GetExecutingAssembly().GetName().Version)
            {
                _downloadUrl = versionInfo.Url;
                // Only the file name of the URL's path is kept, so a URL whose path ends in
                // "/files/setup.msi" saves to "setup.msi" in the temp folder.
                _localInstallerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(versionInfo.Url).LocalPath));
                Message = "Version " + versionInfo.Version + " is available.";
            }
            else
            {
                Message = "The client is up to date.";
            }
        }

        private void DownloadXmlProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            PercentComplete = e.ProgressPercentage;
        }

        /// <summary>
        /// The installer starts only after a download without error; on failure the message shows
        /// the reason and the app keeps running.
        /// </summary>
        private void DownloadUpdateComplete(object sender, AsyncCompletedEventArgs e)
        {
            PercentComplete = 100;

            if (e.Error != null)
            {
                Message = "Unable to download the update: " + e.Error.Message;
                return;
            }

            InstallUpdate();
        }

        private void DownloadUpdateProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            PercentComplete = e.ProgressPercentage;
        }

        private void closeWindow()
        {
            if (RequestClose != null)
                RequestClose();
        }
    }
}
