using System;
using System.Net;
using System.ComponentModel;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;

using Telrino.TBF.WinClientWPF.Views;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.ApiClient.Utilities;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class ApplicationUpdateViewModel : ViewModelBase
    {
        public event Action RequestClose;

        private string _downloadUrl;
        private string _localInstallerPath;

        private ICommand _closeWindowCommand;
        private ICommand _downloadAndInstallUpdateCommand;
        private int _percentComplete;

        public ApplicationUpdateWindow Window { get; set; }

        public ApplicationUpdateViewModel()
        {
            _downloadUrl = "https://updates.example/download/file/00000000-0000-0000-0000-000000000000?rid=RID_PLACEHOLDER";
            _localInstallerPath = "C:/Users/user/Desktop/TransferBigFiles.msi";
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
                    _downloadAndInstallUpdateCommand = new RelayCommand(
                        () => DownloadUpdate(new Uri(_downloadUrl), _localInstallerPath),
                        () => true);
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
            PercentComplete = 100;

            var versionInfo = SerializerUtil.DeserializeGeneric<VersionInfo>(e.Result);
        }

        private void DownloadXmlProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            PercentComplete = e.ProgressPercentage;
        }

        private void DownloadUpdateComplete(object sender, AsyncCompletedEventArgs e)
        {
            PercentComplete = 100;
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
