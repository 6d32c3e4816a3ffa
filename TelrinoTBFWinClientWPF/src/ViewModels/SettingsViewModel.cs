/*
 * Backs the settings dialog: the constructor copies five values from Settings.Default, the dialog
 * edits these copies, and save writes all five back, persists them and closes. Cancel only closes,
 * so the edits are dropped. Closing goes through the base class's RequestClose. Of the copies,
 * only DownloadsFolder raises a change notification.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Properties;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    /// <summary>
    /// Edits a copy of the user settings that the client reads; Save writes them back.
    /// </summary>
    public class SettingsViewModel : WorkspaceViewModel
    {
        private string _downloadsFolder;
        private ICommand _browseDownloadsFolderCommand;
        private ICommand _saveCommand;
        private ICommand _cancelCommand;

        public SettingsViewModel()
        {
            _downloadsFolder = Settings.Default.DownloadsFolder;
            EnableNotificationAreaIcon = Settings.Default.EnableNotificationAreaIcon;
            EnableApplicationNotifications = Settings.Default.EnableApplicationNotifications;
            CloseToTray = Settings.Default.CloseToTray;
            PreferredLocationId = Settings.Default.PreferredLocationId;
        }

        /// <summary>
        /// Raises a change notification so that a folder chosen in the browser dialog shows in the
        /// bound field; the other settings are plain properties that the view only writes.
        /// </summary>
        public string DownloadsFolder
        {
            get { return _downloadsFolder; }
            set
            {
                _downloadsFolder = value;
                OnPropertyChanged("DownloadsFolder");
            }
        }

        public bool EnableNotificationAreaIcon { get; set; }
        public bool EnableApplicationNotifications { get; set; }
        public bool CloseToTray { get; set; }
        /// <summary>
        /// 0 leaves the choice to the account's preferred location.
        /// </summary>
        public int PreferredLocationId { get; set; }

        public List<LocationResponse> Locations
        {
            // Read from the profile on every get, not copied when the dialog opens.
            get { return Profile.Instance.Locations; }
        }

        public ICommand BrowseDownloadsFolderCommand
        {
            get
            {
                return _browseDownloadsFolderCommand ?? (_browseDownloadsFolderCommand = new RelayCommand(browseDownloadsFolder, () => true));
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ?? (_saveCommand = new RelayCommand(save, () => true));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(Close, () => true));
            }
        }

        private void browseDownloadsFolder()
        {
            // The dialog opens at the folder being edited; a cancelled dialog leaves
            // DownloadsFolder as it was.
            var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = _downloadsFolder };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DownloadsFolder = dialog.SelectedPath;
            }
        }

        private void save()
        {
            Settings.Default.DownloadsFolder = _downloadsFolder;
            Settings.Default.EnableNotificationAreaIcon = EnableNotificationAreaIcon;
            Settings.Default.EnableApplicationNotifications = EnableApplicationNotifications;
            Settings.Default.CloseToTray = CloseToTray;
            Settings.Default.PreferredLocationId = PreferredLocationId;
            // Save persists the user settings so they outlive this run; without it the values
            // would last only until the client exits.
            Settings.Default.Save();
            Close();
        }
    }
}
