/*
 * Tracks file and transfer downloads, saves their state as XML in per-user isolated storage, and
 * runs each download on a background thread while pushing progress to the UI. Callers add a
 * download, which saves the metadata, and then start it. On startup LoadDownloads restores
 * unfinished entries so they can be resumed. A download first gets a direct URL from the API,
 * prompting for a password through the synchronization context captured when it was started and
 * retrying after a wrong password, then hands that URL to a ResumableDownload whose events update
 * status, progress and the saved XML. A transfer's files are fetched one after another, gated by a
 * semaphore that each file's Completed or Stopped handler releases.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient.Utilities;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.Properties;
using Telrino.TBF.WinClientWPF.ViewModels;
using Telrino.TBF.WinClientWPF.Views;

namespace Telrino.TBF.WinClientWPF
{
    /// <summary>
    /// Root of the XML saved as downloads.xml. XmlSerializer writes and reads both lists, and
    /// LoadDownloads replaces either list with an empty one when it comes back null.
    /// </summary>
    [Serializable]
    [XmlRoot("Downloads")]
    public class DownloadsMetadata
    {
        public List<FileDownload> Files { get; set; }

        public List<TransferDownload> Transfers { get; set; }
    }

    /// <summary>
    /// Holds the in-memory metadata that every start method, save and event handler in this class
    /// reads and updates, plus the lock that serializes its XML reads and writes.
    /// </summary>
    public class DownloadClient
    {
        /// <summary>
        /// Name of the metadata file inside the user's isolated storage for this assembly;
        /// SaveDownloads rewrites it completely on every call.
        /// </summary>
        private const string METADATA_FILE = "downloads.xml";

        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Maximum count of the per-transfer semaphore; with its initial count of 0 it lets one
        /// file of a transfer run at a time.
        /// </summary>
        private const int MAX_CONCURRENT_DOWNLOADS = 1;
        /// <summary>
        /// Upper bound on attempts to get a download URL per file; only incorrect-password answers
        /// use further attempts, so it caps how many times a wrong password is retried.
        /// </summary>
        private const int MAX_TRIES = 5;

        public DownloadsMetadata Downloads { get; set; }

        private string _downloadsFolder;

        /// <summary>
        /// Taken as a read lock while loading and as a write lock while saving, so a save from a
        /// download thread cannot interleave with another save or with a load.
        /// </summary>
        private ReaderWriterLockSlim _readWriteLock;

        /// <summary>
        /// Starts with two empty lists so AddDownload works even if LoadDownloads is never called,
        /// and resolves the downloads folder up front.
        /// </summary>
        public DownloadClient()
        {
            _readWriteLock = new ReaderWriterLockSlim();
            Downloads = new DownloadsMetadata() { Files = new List<FileDownload>(), Transfers = new List<TransferDownload>() };
            getDownloadsFolder();
        }

        /// <summary>
        /// Replaces Downloads with the saved metadata and drops entries that finished or were
        /// cancelled in an earlier session, leaving paused or interrupted ones to be resumed. If
        /// the file is new and empty or not valid XML for this type, the deserializer throws
        /// InvalidOperationException, which is swallowed so the current Downloads stays in place
        /// (on first run, the empty lists from the constructor).
        /// </summary>
        public void LoadDownloads()
        {
            var xmlSerializer = new XmlSerializer(typeof(DownloadsMetadata));

            using (var isoStore = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                _readWriteLock.EnterReadLock();
                try
                {
                    using (var isoStream = isoStore.OpenFile(METADATA_FILE,
                        FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                    {
                        try
                        {
                            Downloads = (DownloadsMetadata)xmlSerializer.Deserialize(isoStream);
                        }
                        catch (InvalidOperationException)
                        {
                            // the downloads.xml probably does not exist 
                            // or is empty, so it couldn't be deserialized
                        }

                        // filter out files that are already completed or cancelled from previous sessions
                        if (Downloads != null)
                        {
                            if (Downloads.Files != null)
                            {
                                Downloads.Files.RemoveAll(
                                    f => f.Status == DownloadStatus.Completed || f.Status == DownloadStatus.Cancelled);
                            }

                            if (Downloads.Transfers != null)
                            {
                                Downloads.Transfers.RemoveAll(t => t.Status == DownloadStatus.Completed || t.Status == DownloadStatus.Cancelled);
                            }
                        }
                    }
                }
                finally
                {
                    _readWriteLock.ExitReadLock();
                }
            }

            // XML without a Files or Transfers element deserializes to a null list, so both are
            // replaced here; AddDownload and the start methods can then add and enumerate without
            // null checks.
            if (Downloads.Files == null)
            {
                Downloads.Files = new List<FileDownload>();
            }

            if (Downloads.Transfers == null)
            {
                Downloads.Transfers = new List<TransferDownload>();
            }
        }

        /// <summary>
        /// Serializes the whole Downloads object over the previous file; FileMode.Create truncates
        /// it first, so a shorter document leaves no bytes of the old one behind. It is called
        /// after status changes from both the UI thread and download threads.
        /// </summary>
        public void SaveDownloads()
        {
            var xmlSerializer = new XmlSerializer(typeof(DownloadsMetadata));
            using (var isoStore = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                _readWriteLock.EnterWriteLock();
                try
                {
                    using (var isoStream = isoStore.OpenFile(METADATA_FILE,
                        FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        xmlSerializer.Serialize(isoStream, Downloads);
                    }
                }
                finally
                {
                    _readWriteLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Stamps the current profile's confirmation code on the download, adds it to the list that
        /// matches its concrete type, and saves. A download of any other type gets the code but is
        /// not stored, and the metadata is still saved.
        /// </summary>
        public void AddDownload(IDownload download)
        {
            download.UserConfirmationCode = Profile.Instance.ConfirmationCode;
            if (download is TransferDownload)
            {
                Downloads.Transfers.Add((TransferDownload)download);
            }
            else if (download is FileDownload)
            {
                Downloads.Files.Add((FileDownload)download);
            }

            SaveDownloads();
        }

        /// <summary>
        /// Dispatches on the concrete type to start a fresh download: a file starts from byte 0,
        /// which gives it a new non-conflicting path, and a transfer starts with resume false,
        /// which gives it a new folder. Any other type is ignored.
        /// </summary>
        public void StartNewDownload(IDownload download)
        {
            if (download is TransferDownload)
            {
                StartTransferDownload((TransferDownload)download);
            }
            else if (download is FileDownload)
            {
                StartFileDownload((FileDownload)download);
            }
        }

        /// <summary>
        /// Downloads every not-yet-completed file of a transfer into one folder on a background
        /// task. It must be called on a thread with a synchronization context, because
        /// TaskScheduler.FromCurrentSynchronizationContext throws otherwise and the password dialog
        /// is scheduled there. With resume true the saved Path is reused, so partly downloaded
        /// files continue in place.
        /// </summary>
        public void StartTransferDownload(TransferDownload transferDownload, bool resume = false)
        {
            // Clears stop flags left by an earlier pause or failure; while either flag is set, the
            // ProgressChanged handler cancels and the per-file loop skips.
            transferDownload.Stopped = false;
            transferDownload.FileDownloads.ForEach(f => f.Stopped = false);
            var context = TaskScheduler.FromCurrentSynchronizationContext();

            Task.Factory.StartNew(() =>
            {
                // calculate already downloaded bytes: a partly downloaded file's progress reports
                // count from its start, so only completed files are counted here
                long bytesCompleted = transferDownload.FileDownloads.Where(x => x.Status == DownloadStatus.Completed).Sum(x => x.TotalBytes);

                // A new transfer gets a fresh folder; a resumed one keeps the folder recorded in
                // Path.
                if (!resume)
                {
                    getDownloadsFolder();

                    // choose a filename that doesn't delete existing downloads
                    var invalidNameChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
                    // Both invalid file-name and invalid path characters are stripped, so
                    // "Q1/Report" becomes "Q1Report"; a numbered suffix is added only if a folder
                    // of that name already exists.
                    string standardName = transferDownload.Name;
                    foreach (var c in invalidNameChars)
                    {
                        standardName = standardName.Replace(c.ToString(), "");
                    }
                    transferDownload.Path = Path.Combine(_downloadsFolder, chooseNonConflictingDirectoryName(_downloadsFolder, standardName));
                }

                //create the directory in case it no longer exists
                if (!Directory.Exists(transferDownload.Path))
                {
                    Directory.CreateDirectory(transferDownload.Path);
                }

                // The count starts at 0, so each file's download must finish or stop (its Completed
                // or Stopped handler releases the semaphore) before the loop moves to the next file,
                // so files in a transfer download one at a time.
                var semaphore = new SemaphoreSlim(0, MAX_CONCURRENT_DOWNLOADS);
                // Shared by all files in this transfer, so the user is asked for the password at
                // most once unless the server rejects it.
                SecureString password = null;

                // The list is snapshotted with ToList, so files completed during this run are not
                // revisited. A return inside this lambda only ends the current file; setting
                // transferDownload.Stopped makes every later file return at the check below.
                transferDownload.FileDownloads.Where(x => x.Status != DownloadStatus.Completed).ToList().ForEach(fileDownload =>
                {
                    if(transferDownload.Stopped)
                    {
                        return;
                    }

                    // Each file goes directly into the transfer folder under its sanitized name;
                    // because the name does not change, a resumed run computes the same path and
                    // continues the existing partial file.
                    fileDownload.Path = transferDownload.Path + "\\" + removeInvalidFileNameChars(fileDownload.Name);

                    // retrieve download link
                    if (fileDownload.ApiDownloadUrl == null || fileDownload.ApiDownloadUrl == String.Empty)
                    {
                        // The attempt counter and error text start fresh for each file, while
                        // password carries over from earlier files.
                        int tries = 0;
                        string error = "";

                        var api = ApiClientFactory.GetApiWrapper();

                        do
                        {
                            tries++;

                            // prompt for password if file is password protected
                            if (password == null && fileDownload.PasswordProtected && !transferDownload.OwnedByUser)
                            {
                                bool cancel;
                                // Blocks this background thread until the dialog on the captured
                                // context closes; error is empty on the first attempt and holds
                                // the wrong-password message afterwards.
                                password = promptForTransferPassword(fileDownload, context, out cancel, error);
                                if (cancel)
                                {
                                    // Cancelling the dialog pauses rather than cancels, so the
                                    // transfer can be resumed later; Stopped keeps the remaining
                                    // files from starting.
                                    transferDownload.Status = DownloadStatus.Paused;
                                    fileDownload.Status = DownloadStatus.Paused;
                                    transferDownload.Stopped = true;
                                    SaveDownloads();
                                    return;
                                }
                            }

                            var response = api.GetFileDownloadUrl(fileDownload.Id,
                                fileDownload.PasswordProtected && password != null ? password.ToInsecureString() : String.Empty);
                            if (response.Success)
                            {
                                // The URL is saved at once so a resumed run skips both the API
                                // call and the password prompt for this file.
                                fileDownload.ApiDownloadUrl = response.Response.DownloadUrl;
                                SaveDownloads();
                                break;
                            }

                            var errResponse = response as ErrorApiResponse<DownloadUrlFileResponse>;
                            // Only an incorrect password is retried, with a fresh prompt showing
                            // the error; any other failure cancels the transfer and ends the loop.
                            if (errResponse.ErrorCode == ResponseErrorCode.FileDownloadNotAuthorized)
                            {
                                // Matches the exact server message text; any other wording under
                                // the same error code falls through to the cancelling branch
                                // below.
                                if (errResponse.ErrorMessage == "Incorrect transfer password.")
                                {
                                    error = "Transfer password is incorrect.";
                                    password = null;
                                    // continue in a do-while jumps to the tries < MAX_TRIES test,
                                    // so after the fifth wrong password the loop ends without a
                                    // URL.
                                    continue;
                                }
                            }
                            // Shown from the background thread, which the message box blocks until
                            // dismissed; the transfer is marked Cancelled, so LoadDownloads drops
                            // it in the next session.
                            MessageBox.Show("Failed to download transfer: " + errResponse.ErrorMessage, "Error downloading file", MessageBoxButton.OK, MessageBoxImage.Stop);
                            transferDownload.Status = DownloadStatus.Cancelled;
                            fileDownload.Status = DownloadStatus.Cancelled;
                            transferDownload.Stopped = true;
                            SaveDownloads();
                            return;
                        } while (tries < MAX_TRIES);

                        // Reached only when every attempt was a rejected password: five wrong
                        // entries leave tries at 5 and no URL, so the transfer is paused for a
                        // later retry instead of cancelled.
                        if (tries >= MAX_TRIES && String.IsNullOrEmpty(fileDownload.ApiDownloadUrl))
                        {
                            transferDownload.Status = DownloadStatus.Paused;
                            fileDownload.Status = DownloadStatus.Paused;
                            transferDownload.Stopped = true;
                            SaveDownloads();
                            return;
                        }
                    }

                    // start download if it's still not completed
                    var download = new ResumableDownload(new Uri(fileDownload.ApiDownloadUrl), fileDownload.Path);
                    // Runs on the download's thread, and setting e.Cancel is how a pause reaches
                    // the running download. Example: TotalBytes 1000, with 400 bytes from
                    // completed files and 150 of the current one, gives 100 * 550 / 1000 = 55, so
                    // an update is posted only when the shown percentage is below 55. This limits
                    // how often updates are posted.
                    download.ProgressChanged += (sender, e) =>
                    {
                        if(transferDownload.Stopped || fileDownload.Stopped)
                        {
                            e.Cancel = true;
                        }
                        // update progress when a whole new percentage has been reached
                        if (100 * (e.BytesTransferred + bytesCompleted) / transferDownload.TotalBytes > transferDownload.ProgressPercentage)
                        {
                            // BeginInvoke queues the update without blocking the download thread;
                            // the progress properties are set on the dispatcher thread.
                            Application.Current.Dispatcher.BeginInvoke(
                                DispatcherPriority.Normal, (Action)(() =>
                                {
                                    //update transfer
                                    fileDownload.Status = fileDownload.Stopped ? DownloadStatus.Paused : DownloadStatus.Downloading;
                                    fileDownload.BytesTransferred = e.BytesTransferred;
                                    fileDownload.ProgressPercentage = e.ProgressPercentage;

                                    transferDownload.Status = transferDownload.Stopped ? DownloadStatus.Paused : DownloadStatus.Downloading;
                                    // e.BytesTransferred counts the current file from its start,
                                    // so adding bytesCompleted gives the transfer-wide total.
                                    transferDownload.BytesTransferred = e.BytesTransferred + bytesCompleted;
                                    transferDownload.ProgressPercentage =
                                        (int)(100 * transferDownload.BytesTransferred / transferDownload.TotalBytes);
                                }));
                        }
                    };
                    // Invoke, unlike BeginInvoke above, waits until bytesCompleted and the
                    // percentages are updated, so the save below and the next file released by the
                    // semaphore see the new totals.
                    download.Completed += (sender, e) =>
                    {
                        if (e.Exception == null)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() =>
                            {
                                fileDownload.Status = DownloadStatus.Completed;
                                bytesCompleted += fileDownload.TotalBytes;
                                transferDownload.BytesTransferred = bytesCompleted;
                                transferDownload.ProgressPercentage =
                                    (int) (100*transferDownload.BytesTransferred/transferDownload.TotalBytes);

                                // Reaches 100 only once every file's bytes are counted; 999 of
                                // 1000 bytes gives 99.
                                if (transferDownload.ProgressPercentage == 100)
                                {
                                    transferDownload.Status = DownloadStatus.Completed;
                                    MainViewModel.Instance.ShowNotification("Download Complete", "Your transfer has been downloaded successfully.",
                                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                                }

                            }));
                            SaveDownloads();
                        }
                        else
                        {
                            // failDownload cancels the transfer and sets Stopped, so after the
                            // release below each remaining file returns at the top of the loop.
                            failDownload(transferDownload, "The transfer could not be downloaded due to an unexpected server error: " + e.Exception.Message);
                        }

                        // Released on success and on failure alike; otherwise the loop's Wait
                        // would never return.
                        semaphore.Release();
                    };

                    // this will get called when the download is stopped manually or when there is a failure
                    download.Stopped += (sender, e) =>
                    {
                        // Only the file is marked Paused. Unless transferDownload.Stopped was also
                        // set, releasing the semaphore lets the loop start the next remaining
                        // file.
                        fileDownload.Status = DownloadStatus.Paused;
                        semaphore.Release();
                        SaveDownloads();
                    };

                    // Stopped may have been set while the URL was being fetched, in which case the
                    // file is skipped without waiting. Otherwise the download resumes from the
                    // saved BytesTransferred.
                    if (!transferDownload.Stopped)
                    {
                        //start the download (Async method)
                        download.StartAsync(fileDownload.BytesTransferred);

                        //wait for the semaphore to allow the next file to begin downloading
                        semaphore.Wait();
                    }
                });
            });
        }

        /// <summary>
        /// Downloads one file on a separate thread. A startByte of 0 means a fresh download with a
        /// new non-conflicting path under the downloads folder; a nonzero startByte keeps the saved
        /// Path and resumes from that byte. Like StartTransferDownload, it must be called on a
        /// thread with a synchronization context.
        /// </summary>
        public void StartFileDownload(FileDownload fileDownload, long startByte = 0)
        {
            var context = TaskScheduler.FromCurrentSynchronizationContext();

            fileDownload.Stopped = false;
            Action action = () =>
            {
                if (startByte == 0)
                {
                    getDownloadsFolder();
                    fileDownload.Path = Path.Combine(_downloadsFolder,
                        chooseNonConflictingFileName(_downloadsFolder, removeInvalidFileNameChars(fileDownload.Name)));
                }

                //retrieve download link
                if (fileDownload.ApiDownloadUrl == null || fileDownload.ApiDownloadUrl == String.Empty)
                {
                    int tries = 0;
                    string error = "";
                    var api = ApiClientFactory.GetApiWrapper();
                    do
                    {
                        tries++;
                        //prompt for password if file is password protected
                        SecureString password = null;
                        // Unlike the transfer loop, the password is not kept between attempts, so
                        // a protected file prompts on every attempt unless an encrypted password
                        // is stored on the download.
                        if (fileDownload.PasswordProtected)
                        {
                            bool cancel;
                            password = promptForTransferPassword(fileDownload, context, out cancel, error);
                            if (cancel)
                            {
                                // Cancelling the dialog pauses the file in memory only; nothing is
                                // saved here.
                                fileDownload.Status = DownloadStatus.Paused;
                                fileDownload.Stopped = true;
                                return;
                            }
                        }

                        var response = api.GetFileDownloadUrl(fileDownload.Id,
                            fileDownload.PasswordProtected && password != null ? password.ToInsecureString() : String.Empty);
                        if (response.Success)
                        {
                            fileDownload.ApiDownloadUrl = response.Response.DownloadUrl;
                            SaveDownloads();
                            break;
                        }

                        var errResponse = response as ErrorApiResponse<DownloadUrlFileResponse>;
                        if (errResponse.ErrorCode == ResponseErrorCode.FileDownloadNotAuthorized)
                        {
                            if (errResponse.ErrorMessage == "Incorrect transfer password.")
                            {
                                error = "Transfer password is incorrect.";
                                password = null;
                                continue;
                            }
                        }
                        // Any other API error cancels the file, saves it, and shows the message on
                        // this background thread.
                        failDownload(fileDownload, "Failed to download file: " + errResponse.ErrorMessage);
                        return;
                    } while (tries < MAX_TRIES);

                    // Five rejected passwords leave the file paused and saved, so it can be
                    // retried later.
                    if (tries >= MAX_TRIES && String.IsNullOrEmpty(fileDownload.ApiDownloadUrl))
                    {
                        fileDownload.Status = DownloadStatus.Paused;
                        fileDownload.Stopped = true;
                        SaveDownloads();
                        return;
                    }
                }

                //start download if it's still not completed
                var download = new ResumableDownload(new Uri(fileDownload.ApiDownloadUrl), fileDownload.Path);
                // Unlike the transfer handler there is no percentage check, so every progress
                // event posts an update to the dispatcher.
                download.ProgressChanged += (sender, e) =>
                {
                    if (fileDownload.Stopped)
                    {
                        e.Cancel = true;
                    }

                    Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal, (Action)(() =>
                        {
                            fileDownload.Status = fileDownload.Stopped ? DownloadStatus.Paused : DownloadStatus.Downloading;
                            fileDownload.BytesTransferred = e.BytesTransferred;
                            fileDownload.ProgressPercentage = e.ProgressPercentage;
                        }));
                };
                download.Completed += (sender, e) =>
                {
                    if (e.Exception == null)
                    {
                        // Invoke waits for the status change, so the save below records Completed.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() =>
                        {
                            fileDownload.Status = DownloadStatus.Completed;
                            MainViewModel.Instance.ShowNotification("Download Complete",
                                "Your transfer has been downloaded successfully.",
                                Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                        }));
                    }
                    else
                    {
                        failDownload(fileDownload, "The file could not be downloaded due to an unexpected server error: " + e.Exception.Message);
                    }
                    SaveDownloads();
                };

                // this will get called when the download is stopped manually or when there is a failure
                download.Stopped += (sender, e) =>
                {
                    // Path and BytesTransferred are left as they are, so the saved entry can be
                    // resumed later.
                    fileDownload.Status = DownloadStatus.Paused;
                    SaveDownloads();
                };

                //start the download (Async method)
                download.StartAsync(startByte);
            };

            //run the action in a separate thread
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Returns the password for a protected download, with cancel reporting whether the user
        /// dismissed the dialog. A password stored encrypted on the download is decrypted and
        /// returned without asking. Otherwise a modal dialog owned by the main window runs on
        /// uiContext while the calling thread blocks; calling this on that context's own thread
        /// would deadlock the Wait.
        /// </summary>
        private SecureString promptForTransferPassword(FileDownload fileDownload, TaskScheduler uiContext, out bool cancel, string error = "")
        {
            bool willCancel = false;

            cancel = false;
            if (fileDownload.Password != null && fileDownload.Password != String.Empty)
            {
                return SecureUtil.DecryptString(fileDownload.Password);
            }

            var token = Task.Factory.CancellationToken;
            var task = Task<SecureString>.Factory.StartNew(() =>
            {
                bool? dialogResult = false;
                var win = new TransferPasswordWindow();
                var context = new TransferPasswordViewModel();
                context.ErrorMessage = error;
                context.Window = win;
                win.DataContext = context;
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
                dialogResult = win.DialogResult;
                // A null or false DialogResult, as when the window is closed, counts as cancel.
                // The flag goes out through willCancel because a lambda cannot assign an out
                // parameter.
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    willCancel = true;
                    return null;
                }
                return context.TransferPassword;
            }, token, TaskCreationOptions.None, uiContext);

            task.Wait();
            cancel = willCancel;
            return task.Result;
        }

        /// <summary>
        /// Sets _downloadsFolder from the user setting, falling back to Utils.GetDownloadsPath()
        /// when the setting is empty or names a folder that no longer exists. It is called before
        /// each fresh download, so a changed setting takes effect.
        /// </summary>
        private void getDownloadsFolder()
        {
            string downloadsFolder = Properties.Settings.Default.DownloadsFolder;
            if (downloadsFolder == null || downloadsFolder == String.Empty || !Directory.Exists(downloadsFolder))
            {
                _downloadsFolder = Utils.GetDownloadsPath();
            }
            else
            {
                _downloadsFolder = Properties.Settings.Default.DownloadsFolder;
            }
        }

        /// <summary>
        /// Removes only invalid file-name characters; null passes through unchanged, and a name
        /// made only of invalid characters becomes empty.
        /// </summary>
        private static string removeInvalidFileNameChars(string name)
        {
            if (name == null)
            {
                return name;
            }
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c.ToString(), "");
            }
            return name;
        }

        /// <summary>
        /// Inserts " (n)" before the extension until no file of that name exists: with "Report.pdf"
        /// and "Report (1).pdf" present it returns "Report (2).pdf". Each candidate is built from
        /// the preferred name, not the previous candidate, and only the name is returned.
        /// </summary>
        private string chooseNonConflictingFileName(string downloadsDirectory, string preferredFileName)
        {
            string resultingFileName = preferredFileName;
            var resultingFullPath = Path.Combine(downloadsDirectory, preferredFileName);
            int counter = 1;
            while (File.Exists(resultingFullPath))
            {
                resultingFileName = Path.GetFileNameWithoutExtension(preferredFileName) + " (" + counter + ")" + Path.GetExtension(preferredFileName);
                resultingFullPath = Path.Combine(downloadsDirectory, resultingFileName);
                counter++;
            }
            return resultingFileName;
        }

        /// <summary>
        /// Uses the same numbering for folders, appended to the whole name: if "Photos" and "Photos
        /// (1)" exist it returns "Photos (2)".
        /// </summary>
        private string chooseNonConflictingDirectoryName(string downloadsDirectory, string preferredDirectoryName)
        {
            string resultingDirectoryName = preferredDirectoryName;
            var resultingFullPath = Path.Combine(downloadsDirectory, preferredDirectoryName);
            int counter = 1;
            while (Directory.Exists(resultingFullPath))
            {
                resultingDirectoryName = preferredDirectoryName + " (" + counter + ")";
                resultingFullPath = Path.Combine(downloadsDirectory, resultingDirectoryName);
                counter++;
            }
            return resultingDirectoryName;
        }

        /// <summary>
        /// Marks the download Cancelled and stopped and saves before showing a modal error box that
        /// blocks the calling thread, so the status is already on disk while the box is open.
        /// </summary>
        private void failDownload(Download download, string errorMessage)
        {
            download.Status = DownloadStatus.Cancelled;
            download.Stopped = true;
            SaveDownloads();
            MessageBox.Show(errorMessage, "Download Failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
