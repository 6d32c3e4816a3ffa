/*
 * Drives a window for composing a new file transfer: it gathers files, folders, recipients,
 * password, expiry and upload location, then validates them and starts the upload in the
 * background. Most scalar settings live on the private NewTransfer object, while files and
 * recipients live in observable collections the view binds to. The constructor seeds defaults from
 * Profile.Instance and starts a BackgroundWorker whose completion handler refills Locations. Size
 * is a running byte total that every add, remove and clear path keeps in step. The _started flag
 * disables the start command from the first validation step until a check fails or the server
 * rejects the transfer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Input;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient.Utilities;
using Telrino.TBF.WinClientWPF.Converters;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.Properties;
using Telrino.TBF.WinClientWPF.Util;
using Microsoft.Win32;
using System.IO;
using System.Windows.Controls;
using AutoMapper;

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class NewTransferViewModel : ViewModelBase
    {
        #region fields (private)

        /// <summary>
        /// Backing store for Title, Message, DownloadNotification, ExpirationDateTime, LocationId
        /// and SendAsMe, and the place where startTransfer keeps the plain-text passwords. Its
        /// Files and Recipients lists are only copied into the observable collections once, so
        /// later edits to those collections never reach these lists.
        /// </summary>
        private readonly NewTransfer _transfer;
        /// <summary>
        /// Backs canStartTransfer. It is set when a start begins and cleared on every validation
        /// failure and on a failed create call. After a successful start it stays true, so the
        /// command remains disabled.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Kept only so it can be handed to the queued transfer view model when uploads begin.
        /// </summary>
        private readonly Window _window;

        private string _email;
        private string _defaultPassword;
        /// <summary>
        /// Filled by the view and read only by startTransfer, which converts both strings to plain
        /// text only when RequirePassword is set.
        /// </summary>
        private SecureString _password;
        private SecureString _confirmPassword;
        private RecipientRequest _selectedRecipient;
        private RecipientResponse _autoCompleteRecipient;
        private bool _requirePassword;
        private bool _willExpire;
        private bool _forceExpiration;
        /// <summary>
        /// Byte total of every listed entry; changed only through Size so that the view is
        /// notified.
        /// </summary>
        public long _size;
        /// <summary>
        /// Dates the expiry picker must refuse. The constructor fills it with every past day and
        /// today, so tomorrow is the earliest date that can be picked.
        /// </summary>
        private CalendarBlackoutDatesCollection _blackoutDates;
        /// <summary>
        /// Created once and never replaced, since the property has no setter. The view changes its
        /// contents, removeFiles reads them, and OnDispose empties it.
        /// </summary>
        private ObservableCollection<IncompleteTransferFile> _selectedFiles;
        #endregion

        #region attributes (public)

        #region properties (public)

        #region transfer review

        public string Title
        {
            get { return _transfer.Title; }
            set
            {
                _transfer.Title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Message
        {
            get { return _transfer.Message; }
            set
            {
                _transfer.Message = value;
                OnPropertyChanged("Message");
            }
        }

        #endregion

        #region file selection

        public string SenderEmail
        {
            // Read live from the profile on each get; no change notification is ever raised for
            // it.
            get { return Profile.Instance.Email; }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public string DefaultPassword
        {
            get { return _defaultPassword; }
            set
            {
                _defaultPassword = value;
                OnPropertyChanged("DefaultPassword");
            }
        }

        /// <summary>
        /// Unlike most properties here, the setter raises no change notification; the value is only
        /// read when a transfer starts.
        /// </summary>
        public SecureString Password
        {
            get { return _password; }
            set
            {
                _password = value;
            }
        }

        public SecureString ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                _confirmPassword = value;
            }

        }

        public ObservableCollection<RecipientRequest> Recipients { get; set; }

        public RecipientRequest SelectedRecipient
        {
            get { return _selectedRecipient; }
            set
            {
                _selectedRecipient = value;
                OnPropertyChanged("SelectedRecipient");
            }
        }

        public RecipientResponse AutoCompleteRecipient
        {
            get { return _autoCompleteRecipient; }
            set
            {
                _autoCompleteRecipient = value;
                OnPropertyChanged("AutoCompleteRecipient");
            }
        }
        /// <summary>
        /// Exposes the profile's own list rather than a copy, so recipients that startTransfer
        /// appends to the profile also show up in later autocomplete suggestions.
        /// </summary>
        public List<RecipientResponse> RecipientList
        {
            get { return Profile.Instance.Recipients; }
        }

        /// <summary>
        /// Assigned in the constructor to a case-insensitive prefix match on
        /// RecipientResponse.Email. Items of any other type never match.
        /// </summary>
        public AutoCompleteFilterPredicate<object> Filter
        {
            get;
            set;
        }

        public bool DownloadNotification
        {
            get { return _transfer.DownloadNotification; }
            set
            {
                _transfer.DownloadNotification = value;
                OnPropertyChanged("DownloadNotification");
            }
        }

        /// <summary>
        /// Always holds a date after construction, but the request only carries it when WillExpire
        /// is true.
        /// </summary>
        public DateTime? ExpirationDateTime
        {
            get { return _transfer.ExpirationDateTime; }
            set
            {
                _transfer.ExpirationDateTime = value;
                OnPropertyChanged("ExpirationDateTime");
            }
        }

        public int LocationId
        {
            get { return _transfer.LocationId; }
            set
            {
                _transfer.LocationId = value;
                OnPropertyChanged("LocationId");
            }
        }

        public bool RequirePassword
        {
            get { return _requirePassword; }
            set
            {
                _requirePassword = value;
                OnPropertyChanged("RequirePassword");
            }
        }
        public bool SendAsMe
        {
            get { return _transfer.SendAsMe; }
            set
            {
                _transfer.SendAsMe = value;
                OnPropertyChanged("SendAsMe");
            }
        }
        /// <summary>
        /// CanChangeExpiration is derived from this flag, so its notification is raised here as
        /// well.
        /// </summary>
        public bool WillExpire
        {
            get { return _willExpire; }
            set
            {
                _willExpire = value;
                OnPropertyChanged("WillExpire");
                OnPropertyChanged("CanChangeExpiration");
            }
        }

        /// <summary>
        /// Setting it to true also turns WillExpire on; setting it to false leaves WillExpire as it
        /// was. It notifies CanChangeExpiration because that value depends on both flags.
        /// </summary>
        public bool ForceExpiration
        {
            get { return _forceExpiration; }
            set
            {
                _forceExpiration = value;
                if (value)
                {
                    WillExpire = true;
                }
                OnPropertyChanged("ForceExpiration");
                OnPropertyChanged("CanChangeExpiration");
            }
        }

        /// <summary>
        /// True only when expiry is on and not forced. For example, with ForceExpiration true this
        /// is false whatever WillExpire holds, which locks the picker.
        /// </summary>
        public bool CanChangeExpiration
        {
            get { return !_forceExpiration && _willExpire; }
        }

        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        public CalendarBlackoutDatesCollection BlackoutDates
        {
            get { return _blackoutDates; }
            set
            {
                _blackoutDates = value;
                OnPropertyChanged("BlackoutDates");
            }
        }

        #endregion

        #region servers

        public ObservableCollection<LocationResponse> Locations { get; set; }

        /// <summary>
        /// The getter scans Locations for the entry whose id equals _transfer.LocationId and
        /// returns null when none matches or the list is empty. The setter stores only the id, and
        /// a null value leaves the id unchanged.
        /// </summary>
        public LocationResponse SelectedLocation
        {
            get
            {
                foreach (LocationResponse location in Locations)
                {
                    if (location.LocationId == _transfer.LocationId)
                    {
                        return location;
                    }
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    _transfer.LocationId = value.LocationId;
                }
                // Raised under the name "Location", so selectLocation raises "SelectedLocation" on
                // its own after changing the selection.
                OnPropertyChanged("Location");
            }
        }

        #endregion

        #region selected files

        public ObservableCollection<IncompleteTransferFile> Files { get; set; }

        public ObservableCollection<IncompleteTransferFile> SelectedFiles
        {
            get { return _selectedFiles; }
        }

        #endregion

        #region commands
        private ICommand _addFilesCommand;
        private ICommand _addFolderCommand;
        private ICommand _removeFilesCommand;
        private ICommand _clearFilesCommand;
        private ICommand _addRecipientCommand;
        private ICommand _removeRecipientCommand;
        private ICommand _startTransferCommand;
        /// <summary>
        /// Each command is created on first access and then cached, so bindings always receive the
        /// same instance.
        /// </summary>
        public ICommand AddFilesCommand
        {
            get
            {
                return _addFilesCommand ?? (_addFilesCommand = new RelayCommand(()=> addFiles(), ()=>canAddFiles()));
            }
        }

        public ICommand AddFolderCommand
        {
            get
            {
                return _addFolderCommand ?? (_addFolderCommand = new RelayCommand(()=>addFolder(), ()=>canAddFolder()));
            }
        }

        public ICommand RemoveFilesCommand
        {
            get
            {
                return _removeFilesCommand ?? (_removeFilesCommand = new RelayCommand(()=>removeFiles(), ()=>canRemoveFiles()));
            }
        }

        public ICommand ClearFilesCommand
        {
            get
            {
                return _clearFilesCommand ?? (_clearFilesCommand = new RelayCommand(()=>ClearFiles(), ()=>canClearFiles()));
            }
        }

        public ICommand AddRecipientCommand
        {
            get
            {
                return _addRecipientCommand ?? (_addRecipientCommand = new RelayCommand(()=>addRecipient(), ()=>canAddRecipient()));
            }
        }

        public ICommand RemoveRecipientCommand
        {
            get
            {
                return _removeRecipientCommand ?? (_removeRecipientCommand = new RelayCommand(()=>removeRecipient(), ()=>canRemoveRecipient()));
            }
        }

        public ICommand StartTransferCommand
        {
            get
            {
                return _startTransferCommand ?? (
                    _startTransferCommand =
                    new RelayCommand(()=>startTransfer(), ()=>canStartTransfer()));
            }
        }
        #endregion

        #endregion

        #endregion

        #region constructors

        /// <summary>
        /// Order matters here. GetCurrentPlan runs before any plan-dependent profile value is read,
        /// and expiry is set before ForceExpiration so that a forced expiry can switch WillExpire
        /// on. Locations is first built from the cached profile list, and the background refresh
        /// replaces its contents later.
        /// </summary>
        public NewTransferViewModel(Window window)
        {

            _started = false;
            _window = window;
            _selectedFiles = new ObservableCollection<IncompleteTransferFile>();
            _transfer = new NewTransfer();
            _transfer.Files = new List<IncompleteTransferFile>();
            // The collection constructor copies the list's elements, which is none at this point;
            // Files and _transfer.Files are independent from then on.
            Files = new ObservableCollection<IncompleteTransferFile>(_transfer.Files);
            _transfer.Recipients = new List<RecipientRequest>();
            Recipients = new ObservableCollection<RecipientRequest>(_transfer.Recipients);
            Filter = (search, item) =>
                         {
                             var recipient = item as RecipientResponse;
                             return recipient != null && recipient.Email.StartsWith(search, StringComparison.OrdinalIgnoreCase);
                         };
            // The Calendar exists only to satisfy the collection's constructor; what the view uses
            // is the blackout list itself.
            BlackoutDates = new CalendarBlackoutDatesCollection(new Calendar());
            BlackoutDates.AddDatesInPast();
            BlackoutDates.Add(new CalendarDateRange(DateTime.Today));

            Email = "";
            Title = "";
            Message = "";
            var session = Profile.Instance;
            // Called before ExpirationDays, MustExpire, the location and the notification defaults
            // are read from the session below.
            session.GetCurrentPlan();

            // default to 30 days in the future, if no expiration days are set
            if( session.ExpirationDays <= 0 )
            {
                ExpirationDateTime =  DateTime.Now.AddDays(30);
            }
            else
            {
                // Example: ExpirationDays 7 turns WillExpire on and sets the date to now plus 7
                // days. With 0 or less, expiry stays off but the picker still shows now plus 30
                // days.
                WillExpire = true;
                ExpirationDateTime = DateTime.Now.AddDays(session.ExpirationDays);
            }

            ForceExpiration = session.MustExpire;

            // A nonzero saved setting wins. Example: a setting of 0 with a profile preference of 4
            // gives 4, while a setting of 2 gives 2 whatever the profile holds.
            var preferredLocationId = Settings.Default.PreferredLocationId != 0
                                              ? Settings.Default.PreferredLocationId
                                              : session.PreferredLocation;

            // DoWork runs on a pool thread and only refreshes session.Locations. The completion
            // handler then rebuilds the bound collection and disposes the worker.
            var bwLocations = new BackgroundWorker();
            bwLocations.DoWork += (sender, args) =>
            {
                var apiClient = ApiClientFactory.GetApiWrapper();
                
                // A null Response keeps the list the profile already had; an exception skips the
                // assignment and surfaces as args.Error in the completion handler.
                session.Locations = apiClient.GetLocations().Response ?? session.Locations;
            };
            bwLocations.RunWorkerCompleted += (sender, args) =>
            {
                // On failure the locations already held by the profile stay in place; nothing is
                // reselected when the call threw.
                if (args.Error == null)
                {
                    selectLocation(session.Locations, preferredLocationId);
                }
                bwLocations.Dispose();
            };
            bwLocations.RunWorkerAsync();
            // Create the observable collection so it's hooked up for binding
            Locations = new ObservableCollection<LocationResponse>(session.Locations);
            // Until the refresh finishes, the first cached location is the fallback and the
            // preferred one overrides it when present. Example: with cached ids 1, 3 and 5 and a
            // preferred id of 3, the selection ends on 3; with a preferred id of 9 it stays on 1.
            if (Locations.Count > 0)
            {
                SelectedLocation = Locations[0];
            }

            foreach (LocationResponse location in Locations)
            {
                if (location.LocationId == preferredLocationId)
                {
                    SelectedLocation = location;
                    break;
                }
            }

            DownloadNotification = session.DownloadNotification;
            SendAsMe = session.SendEmailFromMe;
            RequirePassword = session.RequirePassword;
            DefaultPassword = session.TransferPassword;
        }

        /// <summary>
        /// Refills the existing Locations collection in place instead of replacing it, so views
        /// bound to it keep the same instance. It selects the preferred id if present and otherwise
        /// the first entry. An empty list selects nothing, and a null Locations makes it return at
        /// once.
        /// </summary>
        private void selectLocation(List<LocationResponse> locations, int preferredLocation)
        {
            var foundPreferred = false;
            if (Locations == null) { return; }
            // Repopulate the observable location collection
            Locations.Clear();
            foreach (var location in locations)
            {
                Locations.Add(location);
            }

            if (Locations.Count > 0)
            {
                // Lookup the new matching location and select it
                foreach (var location in Locations)
                {
                    if (location.LocationId == preferredLocation)
                    {
                        foundPreferred = true;
                        SelectedLocation = location;
                        break;
                    }
                }

                // If we didn't find a match (this would be a pretty drastic server change) then select the first server
                if (!foundPreferred)
                {
                    SelectedLocation = Locations[0];
                }
                OnPropertyChanged("SelectedLocation");
            }
        }

        #endregion

        #region methods

        #region protected

        /// <summary>
        /// Empties the selection collection, which the view may still reference.
        /// </summary>
        protected override void OnDispose()
        {
            _selectedFiles.Clear();
        }
        #endregion

        
        #region add files
        /// <summary>
        /// The dialog does not require the picked names to exist, but AddFiles skips any path that
        /// is neither an existing file nor a directory. The nullable result counts only when it
        /// holds true, so Cancel or a closed dialog adds nothing.
        /// </summary>
        private void addFiles()
        {
            var ofDialog = new OpenFileDialog
                         {
                            Title = "Select Files to Transfer",
                            RestoreDirectory = true,
                            CheckFileExists = false,
                            CheckPathExists = true,
                            Multiselect = true,
                            DereferenceLinks = true
                         };

            var result = ofDialog.ShowDialog();
            if(result.GetValueOrDefault() && result.HasValue)
            {
                AddFiles(ofDialog.FileNames);
            }
            
        }

        private delegate void ZipDelegate(IncompleteTransferFile f);

        /// <summary>
        /// Handles each path by type. An existing file is checked against MaxUploadSize and matched
        /// by name against the list, and a directory goes to AddFolder; a path that is neither is
        /// skipped silently. Duplicates are counted and reported once at the end: one duplicate is
        /// named, two or more get a general message.
        /// </summary>
        public void AddFiles(string[] files)
        {
            var dupCount = 0;
            var dupFile = "";

            foreach (var s in files)
            {
                // The snapshot is retaken for every path, so a file added earlier in the same call
                // is seen. Example: passing the same path twice adds it once and reports one
                // duplicate.
                var listedFiles = new List<IncompleteTransferFile>(Files);

                if (!Directory.Exists(s) && File.Exists(s))
                {
                    FileInfo fileInfo;
                    try
                    {
                        fileInfo = new FileInfo(s);
                    }
                    catch(Exception)
                    {
                    	// A path FileInfo cannot wrap is skipped with no message.
                    	continue;
                    }
                    
                    // An oversized file gets its own message per file and does not count as a
                    // duplicate. The limit is shown through BytesPrefixConverter.
                    if (fileInfo.Length > Profile.Instance.MaxUploadSize)
                    {
                        var bpc = new BytesPrefixConverter();
                        MessageBox.Show("The file \"" + fileInfo.Name + "\" is too large. The maximum file size for your account plan is " + bpc.Convert(Profile.Instance.MaxUploadSize, null, null, null) + ".", "File Too Large", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // Files taken straight from disk need no preparation, so they start as
                        // finished: Calculating false and 100 percent.
                        var file = new IncompleteTransferFile
                                       {
                                           Name = fileInfo.Name,
                                           Size = fileInfo.Length,
                                           Path = fileInfo.FullName,
                                           Calculating = false,
                                           PercentComplete = 100
                                       };

                        // Matching uses the bare name, compared case-sensitively, so two different
                        // folders holding "a.txt" count as a duplicate, while "A.txt" and "a.txt"
                        // do not.
                        if (!listedFiles.Exists(delegate(IncompleteTransferFile f)
                                               {
                                                   return f.Name.Equals(file.Name);
                                               }))
                        {
                            Files.Add(file);
                            // Plain files add their size at once; folder entries add theirs only
                            // after zipping ends.
                            Size += file.Size;
                        }
                        else
                        {
                            dupCount++;
                            dupFile = file.Name;
                        }
                    }
                }
                else if (Directory.Exists(s) && !File.Exists(s))
                {
                    // A path that exists as a directory becomes a single zipped entry.
                    AddFolder(s);
                }
                
            }

            if (dupCount > 1)
            {
                MessageBox.Show("Some files were already in the upload list.", "Duplicate Files");
            }
            else if (dupCount == 1)
            {
                MessageBox.Show("The file \"" + dupFile + "\" is already in your list.", "Duplicate File");
            }
        }

        private bool canAddFiles()
        {
            return true;
        }
        #endregion

        #region add folder
        private void addFolder()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Re-checks the chosen path, because the folder may be gone by the time the dialog
                // closes.
                if (Directory.Exists(dialog.SelectedPath))
                {
                    AddFolder(dialog.SelectedPath);
                }
                else
                {
                    MessageBox.Show("This folder does not exists. Please select a valid folder.", "Add Folder");
                }
            }
        }

        /// <summary>
        /// Lists a folder as one entry named after the folder plus ".zip". The entry stays in
        /// Calculating state while a ZipHandler writes it to local storage on a pool thread. A
        /// folder with subfolders needs a Yes in the confirmation box, while a flat folder is added
        /// without asking. Access errors show a message, and any other exception is dropped without
        /// one.
        /// </summary>
        public void AddFolder(string f)
        {
            var listedFiles = new List<IncompleteTransferFile>(Files);

            try
            {
                var info = new DirectoryInfo(f);
                // Used only to decide whether the confirmation box is needed; the listing also
                // surfaces access errors before anything is created.
                var dirs = Directory.GetDirectories(f);

                var file = new IncompleteTransferFile
                {
                    Name = info.Name + ".zip",
                    Size = 0,
                    Path = info.FullName,
                    TypeStorage = FileLocation.IsolatedStorage,
                    Status = "Incomplete",
                    Calculating = true,
                    PercentComplete = 0,
                };

                // Lookup uses IncompleteTransferFile.FindPredicate; a match shows the
                // duplicate-folder message instead.
                if (listedFiles.Find(IncompleteTransferFile.FindPredicate(file)) == null)
                {
                    // Short-circuit: when there are no subdirectories the prompt is never shown.
                    // Example: a folder holding only files is added directly, while one holding a
                    // subfolder asks first, and No adds nothing.
                    if (dirs.Length == 0 || MessageBox.Show("All the files in this folder and its subfolders will be uploaded. Are you sure?", "Confirm Folder Upload", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        var iso = new LocalStorage();

                        if (!iso.IsoDirectoryExists(Guid.Empty))
                        {
                            iso.MakeDirectory(Guid.Empty);
                        }

                        // Opened under the entry's zip name; the completion callback closes it
                        // before anything reads the stored length.
                        FileStream isoFileStream = iso.GetStream(Guid.Empty, file.Name);
                        file.ZipHandler = new ZipHandler(info.Name, file, isoFileStream);
                        // BeginInvoke on this delegate runs Start on a pool thread and calls the
                        // anonymous callback once Start returns.
                        Action tasker = file.ZipHandler.Start;
                        // Listed once its stream and zip handler exist, so a failure above leaves
                        // no entry calculating for ever.
                        Files.Add(file);
                        // The callback runs on a worker thread once zipping ends; the bound list is
                        // read on the UI thread. If the entry was removed meanwhile, the zip is
                        // deleted here, because removal does not delete a file still being
                        // calculated.
                        tasker.BeginInvoke(delegate
                                               {
                                                   isoFileStream.Close();
                                                   // Invoke blocks this worker until the UI thread
                                                   // answers, so membership is checked against the live
                                                   // bound list.
                                                   if (Application.Current.Dispatcher.Invoke(() => Files.Contains(file)))
                                                   {
                                                       Application.Current.Dispatcher.BeginInvoke(
                                                           System.Windows.Threading.DispatcherPriority.Normal,
                                                           (Action) delegate
                                                                        {
                                                                            // The size is read from the finished zip in storage,
                                                                            // and only then is the entry marked done and its
                                                                            // bytes added to Size.
                                                                            file.Size = iso.GetFileLength(
                                                                                Guid.Empty, file.Name);
                                                                            file.Calculating = false;

                                                                            Size += file.Size;
                                                                        });
                                                   }
                                                   else
                                                   {
                                                       iso.DeleteFile(Guid.Empty, file.Name);
                                                   }
                                               }, null);
                    }
                }
                else
                {
                    MessageBox.Show("The folder '" + info.Name + "' is already in your list.", "Duplicate Folder");
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("Access denied to folder.", "Add Folder", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (SecurityException)
            {
                MessageBox.Show("Access denied to folder.", "Add Folder", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sums file lengths recursively through every subdirectory. An error while listing
        /// subdirectories discards that level's subfolders but keeps the files already counted,
        /// while an error from GetFiles is passed to the caller.
        /// </summary>
        private static long dirSize(DirectoryInfo d)
        {
            long size = 0;
            // Add file sizes.
            var fis = d.GetFiles();
            foreach (var fi in fis)
            {
                size += fi.Length;
            }
            // Add subdirectory sizes.
            try
            {
                var dis = d.GetDirectories();
                foreach (var di in dis)
                {
                    size += dirSize(di);
                }

            }
            catch(Exception)
            {
            }
            return (size);
        }

        private bool canAddFolder()
        {
            return true;
        }

        #endregion

        #region remove files
        /// <summary>
        /// Walking from the end keeps index i valid even if removing an item from Files also drops
        /// it from SelectedFiles. Zipped entries get their handler cancelled, and a finished zip is
        /// deleted from storage. An entry still calculating is left for the AddFolder callback,
        /// which deletes the zip once it finds the entry gone.
        /// </summary>
        private void removeFiles()
        {
            // We need to properly delete the file from IsolatedStorage before remove it from the observable collection for the UI.
            for (int i = SelectedFiles.Count - 1; i >= 0; i--)
            {
                if (SelectedFiles[i].TypeStorage == FileLocation.IsolatedStorage)
                {
                    if (SelectedFiles[i].ZipHandler != null)
                    {
                        SelectedFiles[i].ZipHandler.Cancel();
                    }
                    if (!SelectedFiles[i].Calculating)
                    {
                        var iso = new LocalStorage();
                        iso.DeleteFile(Guid.Empty, SelectedFiles[i].Name);
                    }
                }
                // Decrement the number of bytes to transfer.
                Size -= SelectedFiles[i].Size;
                Files.Remove(SelectedFiles[i]);
            }
        }

        private bool canRemoveFiles()
        {
            return Files.Count > 0 && SelectedFiles.Count > 0;
        }
        #endregion

        #region clear files
        /// <summary>
        /// Applies the same storage clean-up as removeFiles to every entry, then resets Size to
        /// zero outright rather than subtracting each entry.
        /// </summary>
        public void ClearFiles()
        {
            for (int i = Files.Count - 1; i >= 0; i--)
            {
                if (Files[i].TypeStorage == FileLocation.IsolatedStorage)
                {
                    if (Files[i].ZipHandler != null)
                    {
                        Files[i].ZipHandler.Cancel();
                    }
                    if (!Files[i].Calculating)
                    {
                        var iso = new LocalStorage();
                        iso.DeleteFile(Guid.Empty, Files[i].Name);
                    }
                }
            }

            // Clear the normal files.
            Files.Clear();
            Size = 0;
        }

        private bool canClearFiles()
        {
            return Files.Count > 0;
        }
        #endregion

        #region add recipient
        private void addRecipient()
        {
            if (_autoCompleteRecipient != null)
            {
                var listedRecipients = new List<RecipientRequest>(Recipients);

                if (!listedRecipients.Exists(recipient => recipient.Email.Trim().Equals(_autoCompleteRecipient.Email.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    Recipients.Add(new RecipientRequest
                                       {
                                           Email = _autoCompleteRecipient.Email.Trim()
                                       });
                }
                AutoCompleteRecipient = null;
                Email = string.Empty;
            }
            else
            {
                // in case they don't explicitly click the button
                if (_email != null && _email != string.Empty && _email.Contains("@"))
                {
                    var listedRecipients = new List<RecipientRequest>(Recipients);

                    if (!listedRecipients.Exists(recipient => recipient.Email.Trim().Equals(_email.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        Recipients.Add(new RecipientRequest
                                           {
                                               Email = _email.Trim()
                                           });
                    }
                    Email = string.Empty;
                }
            }
        }

        private bool canAddRecipient()
        {
            return true;
        }
        #endregion

        #region remove recipient
        /// <summary>
        /// Each pass removes the same selected item, so after the first pass the item is gone and
        /// the remaining passes change nothing. The field is then cleared directly, so no
        /// SelectedRecipient notification is raised.
        /// </summary>
        private void removeRecipient()
        {
            for (int i = Recipients.Count - 1; i >= 0; i--)
            {
                Recipients.Remove(_selectedRecipient);
            }
            _selectedRecipient = null;
        }

        private bool canRemoveRecipient()
        {
            return _selectedRecipient != null;
        }
        #endregion

        #region start transfer
        private delegate void TransferDelegate(CreateTransferRequest t, List<IncompleteTransferFile> f, bool s);
        /// <summary>
        /// Validates in a fixed order, and each failure shows a message, resets _started and
        /// returns. The checks cover file presence, file count, recipient count, passwords, pending
        /// zips, free storage, credentials and location. On success it fills a default title, saves
        /// new recipients to the profile, builds the request and hands it to doStartTransfer on a
        /// pool thread.
        /// </summary>
        private void startTransfer()
        {
            // Get the profile
            var profile = Profile.Instance;
            _started = true;
            // Drops finished entries of zero bytes, such as empty files, before counting. Size
            // needs no change because those entries added nothing to it.
            for (var i = Files.Count - 1; i >= 0; i--)
            {
                if (Files[i].Size == 0 && !Files[i].Calculating)
                {
                    Files.RemoveAt(i);
                }
            }

            // Check number of files
            if (Files.Count == 0)
            {
                MessageBox.Show("Please select files/folders to begin the transfer!", "New Transfer");
                _started = false;
                return;
            }
            // Example: with MaxFiles 100, the 101st entry blocks the start, and a zipped folder
            // counts as one entry.
            if( Files.Count > profile.MaxFiles)
            {
                MessageBox.Show("You are attempting to upload a lot of files. We'd appreciate it if you either uploaded fewer files or zipped up the files before adding them to the transfer.", "Too Many Files", MessageBoxButton.OK, MessageBoxImage.Error);
                _started = false;
                return;
            }

            // A copy, so the typed address added below reaches the request without changing the
            // bound Recipients list.
            var recipients = new List<RecipientRequest>(Recipients);

            // An address left in the box is added to the request's recipient copy, not to
            // Recipients, so it is not saved to the profile; the recipient limit below counts it.
            if (_email.Contains("@"))
            {

                if (!recipients.Exists(recipient => recipient.Email.Trim().Equals(_email.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    recipients.Add(new RecipientRequest
                                       {
                                           Email = _email.Trim()
                                       });
                }
                Email = string.Empty;
            }

            // A limit of 0 or less means no limit. Example: a limit of 5, with 5 listed plus one
            // typed address, gives 6 and is refused.
            if (Profile.Instance.MaxRecipients > 0 && recipients.Count > Profile.Instance.MaxRecipients)
            {
                MessageBox.Show(String.Format("You can only send a transfer to a maximum of {0} recipients at a time.", Profile.Instance.MaxRecipients), "Too Many Recipients", MessageBoxButton.OK, MessageBoxImage.Error);
                _started = false;
                return;
            }

            if (RequirePassword)
            {
                // Both are kept as plain strings on _transfer, because the request and the
                // mismatch test below compare string values.
                _transfer.Password = _password.ToInsecureString();
                _transfer.ConfirmPassword = _confirmPassword.ToInsecureString();

                if (_password.Length == 0)
                {
                    MessageBox.Show("Password protected was checked, but no password was entered.", "New Transfer");
                    _started = false;
                    return;
                }
                else if (_transfer.Password != _transfer.ConfirmPassword)
                {
                    MessageBox.Show("Passwords do not match.", "New Transfer");
                    _started = false;
                    return;
                }
            }

            // A folder still zipping blocks the start; _started is reset so the user can try again
            // once preparation ends.
            foreach (IncompleteTransferFile file in Files)
            {
                if (file.Calculating)
                {
                    MessageBox.Show("Please wait for folder preparation to complete.", "New Transfer");
                    _started = false;
                    
                    return;
                }
            }

            // Compares the running byte total against the account's free storage, and both numbers
            // are shown in the message through BytesPrefixConverter.
            if (Size > profile.StorageFree)
            {
                var formatter = new BytesPrefixConverter();
                MessageBox.Show("The size of your transfer is " + formatter.Convert(Size, null, null, null) + ", but you only have " + formatter.Convert(profile.StorageFree, null, null, null) + " free space available. Please try removing some files from the transfer or expire some existing transfers.", "Not Enough Free Space", MessageBoxButton.OK, MessageBoxImage.Error);
                _started = false;
                return;
            }

            // If we can't sign in, don't attempt to start the transfer
            if (profile.Credentials == null || profile.Credentials.ApiToken == Guid.Empty)
            {
                _started = false;
                return;
            }

            if (SelectedLocation == null)
            {
                MessageBox.Show("No upload servers are available. Please try again later.", "New Transfer", MessageBoxButton.OK, MessageBoxImage.Error);
                _started = false;
                return;
            }

            // Only an empty title is replaced. Example: a single entry "report.pdf" becomes the
            // title, and three entries give "Untitled Transfer (3 files)".
            if (Title == string.Empty)
            {
                if (Files.Count == 1)
                {
                    Title = Files[0].Name;
                }
                else if (Files.Count > 1)
                {
                    Title = "Untitled Transfer (" + Files.Count + " files)";
                }
                else
                {
                    Title = "(empty transfer)";
                }
            }

            // Detach the files from the selected files collection so that we don't ruin data-binding with threaded collection edits below.
            var localFileQueue = new List<IncompleteTransferFile>(Files);

            // Don't forget to add recipients to the profile's recipient list
            foreach (var recip in Recipients)
            {
                if (!profile.Recipients.Exists(delegate(RecipientResponse r)
                {
                    return r.Email.Trim().Equals(recip.Email.Trim(), StringComparison.OrdinalIgnoreCase);
                }))
                {
                    Profile.Instance.Recipients.Add(new RecipientResponse
                    {
                        Email = recip.Email.Trim()
                    });
                }
            }

            // Now that we know everything is ok, create the transfer request

            var files = new List<FileRequest>();
            foreach (var file in localFileQueue)
            {
                files.Add(new FileRequest
                {
                    Name = file.Name,
                    Description = file.Description,
                    Size = file.Size
                });
            }

            // Expiry is sent only when WillExpire is on, and the passwords only when
            // RequirePassword is on; otherwise those fields are null.
            var createTransferRequest = new CreateTransferRequest
                                      {
                                          TransferRequest = new TransferRequest
                                                                {
                                                                    Title = Title,
                                                                    SenderName = profile.Name,
                                                                    SenderEmail = profile.Email,
                                                                    ExpirationDateTime = WillExpire ? ExpirationDateTime : null,
                                                                    DownloadNotification = DownloadNotification,
                                                                    Password = _requirePassword ? _transfer.Password : null,
                                                                    ConfirmPassword = _requirePassword ? _transfer.ConfirmPassword : null,
                                                                },
                                          LocationId = SelectedLocation.LocationId,
                                          Recipients = recipients,
                                          Message = Message,
                                          Files = files
                                      };
            // The create call runs on a pool thread, so the window stays responsive; _started
            // stays true, which keeps the start command disabled.
            var dlgt = new TransferDelegate(doStartTransfer);
            dlgt.BeginInvoke(createTransferRequest, localFileQueue, SendAsMe, null, null);

        }

        /// <summary>
        /// Runs on a pool thread. It calls the create endpoint and, on success, maps the response
        /// to a ServerTransfer, queues a view model for it at the top of the transfer list through
        /// the dispatcher, then starts the uploads with the S3 settings returned by the server. Any
        /// other result becomes an error message shown on the UI thread.
        /// </summary>
        private void doStartTransfer(CreateTransferRequest createTransferRequest, List<IncompleteTransferFile> localFileQueue, bool sendAsMe)
        {
            // Create the API wrapper from the factory
            var apiClient = ApiClientFactory.GetApiWrapper();

            // Call the create transferAPI endpoint
            var result = apiClient.CreateTransferAndFiles(createTransferRequest);
            TransferDetailResponse transfer = result.Response;

            // Grab the status code from the ApiResponse so we can display an error message if it failed
            var statusCode = result.StatusCode;

            // A response without a file list counts as a failure just like a null response.
            if (transfer != null && transfer.Files != null)
            {
                var tdvm = new QueuedTransferDetailViewModel(Mapper.Map<TransferDetailResponse, ServerTransfer>(transfer));

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                {
                    // Add the queued transfer to the collection
                    MainViewModel.Instance.QueuedTransferListViewModel.Transfers.Insert(0, tdvm);
                });

                // Call the delegate to init the uploads
                tdvm.DoInitNewTransfer(localFileQueue, SendAsMe, _window, 
                    new S3Settings
                        {
                            BucketName = transfer.S3Bucket,
                            ReducedRedundancy = transfer.S3ReducedRedundancy,
                            Credentials = transfer.S3Credentials,
                            ChunkSize = transfer.S3ChunkSize,
                            ConcurrentUploads = transfer.S3ConcurrentUploads
                        });
            }
            else
            {
                // Since the create transfer call failed, we can figure out why via the status code
                var message = "";
                // Maps the known failure codes to a reason; any other code, including one from a
                // call that never reached the server, gets the generic advice.
                switch (statusCode)
                {
                    case TbfStatusCode.AccountOverQuota:
                        message = "There is not enough free storage space in your account";
                        break;
                    case TbfStatusCode.TooManyRecipients:
                        message = "You have entered too many recipients";
                        break;
                    case TbfStatusCode.FileTooLarge:
                        message = "A file is too large";
                        break;
                    case TbfStatusCode.TransferTooLarge:
                        message = "The transfer is too large";
                        break;
                    case TbfStatusCode.PasswordConfirmMismatch:
                        message = "The transfer passwords do not match";
                        break;
                    default:
                        message = "Please try again later";
                        break;
                }

                // Shown on the UI thread, where _started is also reset so the user can retry.
                // Example text: The transfer "Photos" failed to start. A file is too large.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                {
                    MessageBox.Show("The transfer \"" + Title + "\" failed to start. " + message + ".", "New Transfer", MessageBoxButton.OK, MessageBoxImage.Error);
                    _started = false;
                });
            }
        }

        private bool canStartTransfer()
        {
            // Disabled from the moment a start begins until a check fails or the server rejects
            // the transfer.
            return !_started;
        }

        #endregion

        #endregion
    }
}
