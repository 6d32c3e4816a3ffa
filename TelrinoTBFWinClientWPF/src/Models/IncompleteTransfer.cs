/*
 * Resumes and finishes uploading a transfer whose files are not all sent, then finalizes it with
 * the server and moves it into the sent list. DoTransfer first works out how many bytes each
 * started file already has on the server, then starts a one-second UI timer that turns the view
 * model's counters into a rate and a time left. It then uploads each Incomplete file, either as
 * ranged 1 MiB chunks through the API (Upload) or as parallel multipart parts to S3 (UploadToS3).
 * Both upload paths and the S3 worker threads add to the same view model counters, and their loops
 * check the view model's DetailStatus, so a pause stops work between chunks, parts and files.
 * Upload failures and a missing finalize reply end with the transfer paused and, for exceptions, a
 * message shown, rather than an exception thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using AutoMapper;
using Telrino.TBF.WinClientWPF.ViewModels;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using System.Threading;

namespace Telrino.TBF.WinClientWPF.Models
{
    [Serializable]
    [XmlType(TypeName = "IncompleteTransfer")]
    public class IncompleteTransfer
    {
        /// <summary>
        /// Multiplier for the S3 retry limit: with 4 concurrent uploads and 3 parts the limits are
        /// 5*4 = 20 and 5*3 = 15, so the check after a round throws once more than 15 failures have
        /// been counted.
        /// </summary>
        const int MAX_TRIES = 5;
        
        /// <summary>
        /// One helper shared by every instance, used here to get file lengths, read the files kept
        /// in isolated storage and remove them after finalizing.
        /// </summary>
        [XmlIgnore]
        [NonSerialized]
        public static LocalStorage iso = new LocalStorage();
        
        public Guid Id { get; set; }
        public bool SendAsMe { get; set; }
        /// <summary>
        /// Holds the server's status for the TransferResponse constructor; the other two
        /// constructors set it to "Incomplete".
        /// </summary>
        public string Status { get; set; }
        public List<IncompleteTransferFile> Files { get; set; }
        /// <summary>
        /// Sum of the files' sizes, computed by the constructors; nothing shown here recomputes it
        /// if Files changes later.
        /// </summary>
        public long Size { get; set; }
        public TransferDetailStatus DetailStatus { get; set; }
        /// <summary>
        /// When it has a bucket name, credentials, a session token and a secret key, DoTransfer
        /// uploads through S3 instead of ranged API chunks.
        /// </summary>
        public S3Settings S3Settings { get; set; }

        /// <summary>
        /// Mirrors the view model's BytesTransferred and is rewritten after each chunk, each S3
        /// progress callback and each failed part.
        /// </summary>
        [NonSerialized]
        public long ActiveBytesTransferred;

        /// <summary>
        /// Created anew by each DoTransfer run; its Tag carries the view model that dt_Tick reads.
        /// </summary>
        [NonSerialized]
        private DispatcherTimer dt;
        
        /// <summary>
        /// Guards the retry queue in UploadToS3, which part-upload threads enqueue onto while the
        /// caller thread dequeues, and the progress counters those threads share.
        /// </summary>
        private object key = new object();

        /// <summary>
        /// Parameterless constructor required for XML deserialization.
        /// </summary>
        public IncompleteTransfer() { }

        /// <summary>
        /// Sums the file sizes into Size, e.g. files of 100, 200 and 300 bytes give 600; an empty
        /// list gives 0 and a null list throws in the loop.
        /// </summary>
        public IncompleteTransfer(TransferResponse transfer, List<IncompleteTransferFile> files, bool sendAsMe = false) {
            Id = transfer.TransferId;
            SendAsMe = sendAsMe;
            Status = transfer.TransferStatus;
            Files = files;
            Size = 0;
            DetailStatus = TransferDetailStatus.InProgress;
            ActiveBytesTransferred = 0;
            foreach (var file in files)
            {
                Size += file.Size;
            }
        }

        /// <summary>
        /// Same as the TransferResponse constructor except that Status starts as "Incomplete"
        /// instead of the server's value.
        /// </summary>
        public IncompleteTransfer(TransferDetailResponse transfer, List<IncompleteTransferFile> files, bool sendAsMe = false) {
            Id = transfer.TransferId;
            SendAsMe = sendAsMe;
            Status = "Incomplete";
            Files = files;
            Size = 0;
            DetailStatus = TransferDetailStatus.InProgress;
            ActiveBytesTransferred = 0;
            foreach (var file in files)
            {
                Size += file.Size;
            }
        }

        /// <summary>
        /// For a transfer known only by its id; otherwise the same as the TransferDetailResponse
        /// constructor.
        /// </summary>
        public IncompleteTransfer(Guid transferId, List<IncompleteTransferFile> files, bool sendAsMe = false) {
            Id = transferId;
            SendAsMe = sendAsMe;
            Status = "Incomplete";
            Files = files;
            Size = 0;
            DetailStatus = TransferDetailStatus.InProgress;
            ActiveBytesTransferred = 0;
            foreach (var file in files)
            {
                Size += file.Size;
            }
        }

        /// <summary>
        /// Runs the whole resume synchronously: each upload call returns only when its file is
        /// done, failed or paused, so finalizing starts only after every Incomplete file has been
        /// tried. A paused view model makes it return before any work.
        /// </summary>
        public void DoTransfer(QueuedTransferDetailViewModel tdvm) {
            if (tdvm.DetailStatus == TransferDetailStatus.Paused)
            {
                return;
            }

            var api = ApiClientFactory.GetApiWrapper();
            S3ApiWrapper s3api = null;
            var totalBytesUploaded = 0L;

            try
            {
                //determine if proceed with: s3 or chunking
                bool sendWithS3 = S3Settings != null && !String.IsNullOrWhiteSpace(S3Settings.BucketName) && S3Settings.Credentials != null && !String.IsNullOrWhiteSpace(S3Settings.Credentials.SessionToken) && !String.IsNullOrWhiteSpace(S3Settings.Credentials.SecretAccessKey);

                // First pass: sets each started file's Start to the bytes the server or S3 already
                // holds and sums them, so the counters resume from there instead of 0. Files not
                // yet started add nothing.
                foreach (var file in Files)
                {
                    // A started S3 file must have an upload id; if it is Incomplete, its uploaded
                    // bytes are read back from S3, otherwise the whole file counts as sent.
                    if (sendWithS3 && file.IsStarted && !String.IsNullOrWhiteSpace(file.S3UploadId))
                    {
                        if (file.Status == "Incomplete")
                        {
                            try
                            {
                                //start = The number of bytes currently uploaded
                                s3api = S3ApiWrapper.CreateS3ApiWrapperClient(S3Settings, file.Id.ToString(), file.Path, file.S3UploadId);
                                file.Start = s3api.UploadedTotalBytes;
                                totalBytesUploaded += s3api.UploadedTotalBytes;
                            }
                            catch
                            {
                                //we are either unable to create the client or the upload is not valid
                                file.S3UploadId = null; //below we will create a new s3api and then create a new S3UploadId
                            }
                            finally
                            {
                                if (s3api != null)
                                {
                                    s3api.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // A finished S3 file counts in full, e.g. a 5,000,000-byte file adds
                            // 5,000,000.
                            totalBytesUploaded += file.Size;
                        }
                    }
                    else if (!sendWithS3 && file.IsStarted && file.ApiUploadURL != "")
                    {
                        long uploadedBytes;
                        // The local length is read again because the server is asked how many
                        // bytes of that length it holds.
                        if (file.TypeStorage == FileLocation.IsolatedStorage)
                        {
                            file.Length = iso.GetFileLength(Id, file.Name);
                        }
                        else
                        { //Path
                            // A path that is now a directory or is missing is skipped and keeps
                            // its previous Start.
                            if (Directory.Exists(file.Path) || !System.IO.File.Exists(file.Path))
                            {
                                continue;
                            }
                            var localFile = new FileInfo(file.Path);
                            file.Length = localFile.Length;
                        }
                        // The byte count the server reports for this upload URL becomes the offset
                        // Upload resumes from.
                        uploadedBytes = api.GetBytesUploaded(file.ApiUploadURL, file.Length);
                        file.Start = uploadedBytes;
                        totalBytesUploaded += uploadedBytes;
                    }
                }

                // Both counters start from the already-uploaded total, and
                // BytesRecentlyTransferred restarts at 0 so the rate in dt_Tick counts only bytes
                // sent since this resume.
                ActiveBytesTransferred = tdvm.BytesTransferred = totalBytesUploaded;
                tdvm.BytesRecentlyTransferred = 0;
                tdvm.LastResumedDateTime = DateTime.Now;

                // The timer is bound to the application dispatcher, so dt_Tick runs on the UI
                // thread once a second while the uploads below keep this method busy.
                dt = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
                dt.Tick += new EventHandler(dt_Tick);
                dt.Interval = TimeSpan.FromMilliseconds(1000);
                dt.Tag = tdvm;
                dt.Start();

                // Second pass uploads only Incomplete files. The status check at the top of each
                // iteration makes a pause set during an earlier file end the method before
                // finalizing.
                foreach (var file in Files.Where(file => file.Status == "Incomplete"))
                {
                    if (tdvm.DetailStatus != TransferDetailStatus.InProgress)
                    {
                        return;
                    }
                    
                    Console.WriteLine("Working on file " + file.Id);
                    // The length is refreshed because Upload and UploadToS3 size their chunks and
                    // parts from it.
                    if (file.TypeStorage == FileLocation.IsolatedStorage)
                    {
                        file.Length = iso.GetFileLength(Id, file.Name);
                    }
                    else
                    { //Path
                        if (Directory.Exists(file.Path) || !System.IO.File.Exists(file.Path))
                        {
                            continue;
                        }
                        var localFile = new FileInfo(file.Path);
                        file.Length = localFile.Length;
                    }
                    
                    if (sendWithS3)
                    {
                        if (tdvm.DetailStatus != TransferDetailStatus.InProgress)
                        {
                            return;
                        }

                        // Marked started before sending, so a later resume's first pass asks the
                        // server or S3 for the bytes already uploaded.
                        file.IsStarted = true;
                        UploadToS3(file, Id, tdvm);
                    }
                    else
                    {
                        // An empty upload URL means the file is skipped on the chunked path.
                        if (file.ApiUploadURL != "")
                        {
                            if (tdvm.DetailStatus != TransferDetailStatus.InProgress)
                            {
                                return;
                            }
                            
                            file.IsStarted = true;
                            // Resumes at the offset found in the first pass; a file that was not
                            // started keeps whatever Start it already held.
                            Upload(file.ApiUploadURL, file, Id, tdvm, file.Start);
                        }
                    }
                }

                // Only a run that got through every file while InProgress moves on to finalizing;
                // a pause during the last file falls through here and is left unchanged.
                if (tdvm.DetailStatus == TransferDetailStatus.InProgress)
                {
                    tdvm.DetailStatus = TransferDetailStatus.Finalizing;
                }

                if (tdvm.DetailStatus == TransferDetailStatus.Finalizing)
                {
                    // The third argument is true for the chunked path and false for S3.
                    var result = api.FinalizeTransfer(Id, SendAsMe, !sendWithS3);
                    var transferResponse = result.Response;
                    if(transferResponse != null)
                    {
                        // A reply with any status other than Available changes nothing, and the
                        // view model stays at Finalizing.
                        if (transferResponse.TransferStatus == "Available")
                        {
                            transferResponse.PasswordProtected = tdvm.PasswordProtected;
                            // The stored copies are deleted and this instance is dropped from the
                            // saved list before saving, so the transfer is no longer kept for
                            // resume.
                            iso.RemoveTransferFiles(Id);
                            Profile.Instance.Data.IncompleteTransfers.Remove(this);
                            Profile.Instance.Data.Save();
                            tdvm.DownloadPageUrl = transferResponse.DownloadUrl;
                            tdvm.Size = transferResponse.Size;
                            tdvm.CreatedDateTime = transferResponse.CreatedDateTime;
                            tdvm.DetailStatus = DetailStatus = TransferDetailStatus.Available;
                            tdvm.Status = transferResponse.TransferStatus;

                            // Only files already Complete become Available.
                            foreach (var file in tdvm.Files)
                            {
                                if (file.Status == "Complete")
                                {
                                    file.Status = "Available";
                                }
                            }

                            // The profile's storage figures shift by the size the server reports
                            // for the finished transfer.
                            Profile.Instance.StorageUsed += transferResponse.Size;
                            Profile.Instance.StorageFree -= transferResponse.Size;

                            if (Properties.Settings.Default.EnableApplicationNotifications)
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    MainViewModel.Instance.ShowNotification("Transfer Completed", "The transfer \"" + tdvm.Title + "\" has been completed successfully.", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                                }));
                            }

                            // The sent-list entry is mapped from the reply and inserted at the top
                            // on the UI dispatcher, because the list and its view are bound to the
                            // UI.
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(()=> {
                                MainViewModel.Instance.SentTransferListViewModel.Transfers.Insert(0, new SentTransferDetailViewModel(Mapper.Map<ServerTransfer>(transferResponse)));
                                //Triggers list rebinding, weird but needed to see in UI
                                MainViewModel.Instance.SentTransferListViewModel.CollectionView.Refresh();
                            }));
                        }
                    }
                    else
                    {
                        if (Properties.Settings.Default.EnableApplicationNotifications)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                MainViewModel.Instance.ShowNotification("Transfer Failed", "The transfer \"" + tdvm.Title + "\" failed to complete due to an unknown error.", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                            }));
                        }
                        // A missing reply pauses both the view model and this model and saves, so
                        // the transfer stays in the saved list for a later resume.
                        tdvm.DetailStatus = DetailStatus = TransferDetailStatus.Paused;
                        Profile.Instance.Data.Save();
                    }
                }
            }
            catch
            {
                // Any exception, including one thrown from Upload, ends the run here; only the
                // view model is paused, and the model's DetailStatus and the saved profile are
                // left unchanged.
                tdvm.DetailStatus = TransferDetailStatus.Paused;
                MessageBox.Show(string.Format("An unexpected error occurred while processing the transfer '{0}'. The transfer has been paused; please resume the upload. If the error persists, please check your internet connection and/or try creating a new transfer.", tdvm.Title), "New Transfer");
            }
        }

        /// <summary>
        /// Once a second, derives the rate from bytes sent since the last resume over the time
        /// since then. E.g. 3,000,000 bytes in 10 s gives 300,000 B/s; with Size 10,000,000 and
        /// 4,000,000 sent, 6,000,000 / 300,000 = 20 s remain.
        /// </summary>
        public void dt_Tick(object sender, EventArgs e)
        {
            // Reads the view model through the field, which holds the timer of the latest
            // DoTransfer run.
            var tdvm = (QueuedTransferDetailViewModel) dt.Tag;
            if (tdvm.DetailStatus == TransferDetailStatus.InProgress)
            {
                // With a Size of 0 nothing is updated, and the timer keeps running.
                if (tdvm.Size != 0)
                {
                    tdvm.BytesTransferredDisplay = tdvm.BytesTransferred;
                    var now = DateTime.Now;
                    var timeSinceStarted = now.Subtract(tdvm.LastResumedDateTime);
                    // The guard protects the division by elapsed time; a rate of 0, as before the
                    // first bytes after a resume, leaves the time remaining as it was.
                    if(timeSinceStarted.TotalSeconds != 0)
                    {
                        tdvm.TransferRate = Math.Round(tdvm.BytesRecentlyTransferred/timeSinceStarted.TotalSeconds, 1);
                        if (tdvm.TransferRate != 0)
                        {
                            var seconds = (long)Math.Round((tdvm.Size - tdvm.BytesTransferred) / tdvm.TransferRate);
                            TimeSpan ts = new TimeSpan(TimeSpan.TicksPerSecond * (seconds));
                            tdvm.TimeRemaining = ts;
                        }
                    }
                    else
                    {
                        // With no elapsed time, the rate is shown as the whole size and the time
                        // left as zero.
                        tdvm.TransferRate = tdvm.Size;
                        tdvm.TimeRemaining = new TimeSpan(0, 0, 0);
                    }

                    // The timer stops here only on exact equality; otherwise it runs until the
                    // status leaves InProgress.
                    if (tdvm.BytesTransferred == tdvm.Size)
                    {
                        tdvm.TimeRemaining = new TimeSpan(0, 0, 0);
                        var timer = (DispatcherTimer)sender;
                        timer.Stop();
                    }
                }
            }
            else
            {
                tdvm.TimeRemaining = new TimeSpan(0, 0, 0);
                var timer = (DispatcherTimer)sender;
                timer.Stop();
            }
        }

        /// <summary>
        /// Sends the byte range from start to the end of the file in 1 MiB requests. Files of 1 MiB
        /// or less go in one request read whole from the start. The file is marked Complete only if
        /// every chunk was read and sent.
        /// </summary>
        public void Upload(string apiUploadURL, IncompleteTransferFile file, Guid transferId, QueuedTransferDetailViewModel tdvm, long start = 0)
        {
            var api = ApiClientFactory.GetApiWrapper();
            // With no URL nothing is sent, and the file stays Incomplete.
            if (apiUploadURL == null || apiUploadURL == String.Empty)
                return;

            var hasError = false;
            // end is the last byte index of the whole file, clamped to 0 for an empty file.
            var end = file.Length - 1;
            if (end < 0)
                end = 0;
            var chunkSize = 1048576;
            var uploadURL = new Uri(apiUploadURL);
            bool isolated = file.TypeStorage == FileLocation.IsolatedStorage;
            if (file.Length > chunkSize)
            {
                // The chunk count covers only the bytes from start on: Length 2,500,000 with start
                // 1,048,576 leaves 1,451,424 bytes, so 2 chunks. If start equals Length there are
                // 0 chunks and the file is marked Complete at once.
                var chunks = (long)Math.Ceiling((double)(end - start + 1) / chunkSize);
                FileStream fs = null;
                IsolatedStorageFileStream isfs = null;

                if (isolated)
                {
                    try
                    {
                        // Opens the file under this transfer's id in the shared isolated store and
                        // moves to start, so reading resumes at the server's offset.
                        isfs = new IsolatedStorageFileStream(transferId.ToString() + "\\" + @file.Name, FileMode.Open, FileAccess.Read, FileShare.Read, iso.isoStore);
                        if (start > 0)
                        {
                            isfs.Seek(start, SeekOrigin.Begin);
                        }
                    }
                    // DoTransfer pauses the transfer and tells the user, instead of finalizing
                    // it without this file.
                    catch (Exception) { throw; }
                }
                else
                {
                    if (file.TypeStorage == FileLocation.Path)
                    {
                        // A path that is now a directory or is missing returns before anything is
                        // sent, and the file stays Incomplete.
                        if (Directory.Exists(file.Path) || !System.IO.File.Exists(file.Path))
                        {
                            return;
                        }
                        try
                        {
                            fs = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan);
                            if (start > 0)
                            {
                                fs.Seek(start, SeekOrigin.Begin);
                            }
                        }
                        catch (Exception) { throw; }
                    }
                    else
                    {
                        // Any storage type other than isolated storage and Path sends nothing.
                        return;
                    }
                }

                // The streams are closed also when a chunk upload throws.
                using (fs)
                using (isfs)
                for (long j = 0; j < chunks; j++)
                {
                    // A pause makes the remaining iterations send nothing, though the loop still
                    // runs up to its count.
                    if (tdvm.DetailStatus == TransferDetailStatus.InProgress)
                    {
                        // Each chunk spans chunkSize bytes from start except the last, which ends
                        // at the file's last byte; in the example above the chunks are
                        // 1,048,576..2,097,151 and 2,097,152..2,499,999, the last one 402,848
                        // bytes.
                        if (j == chunks - 1)
                        {
                            end = file.Length - 1;
                        }
                        else
                        {
                            end = start + chunkSize - 1;
                        }

                        // The buffer is sized to this chunk, so no chunk holds more than 1 MiB in
                        // memory.
                        var data = new byte[end - start + 1];

                        if (isolated)
                        {
                            if (isfs != null)
                            {
                                try
                                {
                                    var length = Convert.ToInt32(end - start + 1);
                                    isfs.Read(data, 0, length);
                                }
                                catch (Exception)
                                {
                                    hasError = true;
                                    break;
                                }
                            }
                            else
                            {
                                hasError = true;
                                break;
                            }
                        }
                        else
                        {
                            // The path is checked again for every chunk; if it has become a
                            // directory or has vanished, the loop stops with hasError and the file
                            // stays Incomplete.
                            if (!Directory.Exists(file.Path) && System.IO.File.Exists(file.Path))
                            {
                                if (fs != null)
                                {
                                    try
                                    {
                                        var length = Convert.ToInt32(end - start + 1);
                                        fs.Read(data, 0, length);
                                    }
                                    catch (Exception)
                                    {
                                        hasError = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    hasError = true;
                                    break;
                                }
                            }
                            else
                            {
                                hasError = true;
                                break;
                            }
                        }

                        // No reply means the chunk was not sent, so it is neither counted nor
                        // marked Complete.
                        if (api.UploadChunk(apiUploadURL, data, start, end, file.Length) == null)
                        {
                            throw new Exception("The chunk could not be sent.");
                        }
                        // The counters grow by the chunk's length only after the server has
                        // replied; dt_Tick turns these values into rate and time left.
                        tdvm.BytesTransferred += end - start + 1;
                        ActiveBytesTransferred = tdvm.BytesTransferred;
                        tdvm.BytesRecentlyTransferred += end - start + 1;
                        // start moves a full chunk even after the last one, so it ends at or past
                        // Length: in the example 1,048,576 + 2 * 1,048,576 = 3,145,728.
                        start += chunkSize;
                    }
                }

                // A pause skips the chunks left, so start is short of the file's end.
                if (!hasError && start >= file.Length)
                {
                    file.Status = "Complete";
                }

                if (fs != null)
                {
                    fs.Close();
                }

                if (isfs != null)
                {
                    isfs.Close();
                }
            }
            else
            {
                // Files of 1 MiB or less go in one request with the range start..end, and only
                // while the transfer is InProgress.
                if (tdvm.DetailStatus == TransferDetailStatus.InProgress)
                {
                    var data = new byte[file.Length];
                    
                    if (isolated)
                    {
                        // A null result from isolated storage sends nothing and leaves the file
                        // Incomplete.
                        data = iso.IsoReadByteArrayFromFile(transferId, file.Name);
                    }
                    else
                    {
                        if (!Directory.Exists(file.Path) && System.IO.File.Exists(file.Path))
                        {
                            try
                            {
                                data = System.IO.File.ReadAllBytes(file.Path);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    if (data != null)
                    {
                        api.UploadChunk(apiUploadURL, data, start, end, data.LongLength);
                        tdvm.BytesTransferred += end - start + 1;
                        ActiveBytesTransferred = tdvm.BytesTransferred;
                        tdvm.BytesRecentlyTransferred += end - start + 1;
                        file.Status = "Complete";
                    }
                }
            }
        }

        /// <summary>
        /// One S3 part: Index is its part number counted from 1, Position its byte offset in the
        /// file, and ThreadId its worker's slot in the current round's thread list, set just before
        /// that thread starts.
        /// </summary>
        private class UploadParameters
        {
            public int ThreadId { get; set; }
            public int Index { get; set; }
            public long Position { get; set; }
        }
        
        /// <summary>
        /// Uploads one file as an S3 multipart upload in rounds of up to ConcurrentUploads threads,
        /// each sending one part; failed parts go back on the queue for a later round. Once all
        /// parts are sent, it completes the upload on S3 and tells the API the file is finished.
        /// Errors are caught here: the transfer is paused, the user is told and the file stays
        /// Incomplete, so DoTransfer stops before finalizing.
        /// </summary>
        private void UploadToS3(IncompleteTransferFile file, Guid transferId, QueuedTransferDetailViewModel tdvm)
        {
            var api = ApiClientFactory.GetApiWrapper();
            S3ApiWrapper s3api = null;

            try
            {
                // Isolated-storage files are handed to the S3 client by their physical path, Path
                // files by their own path.
                var filePath = file.TypeStorage == FileLocation.Path ? file.Path : iso.GetDirectoryPhysicalPath(transferId, file.Name);
                s3api = S3ApiWrapper.CreateS3ApiWrapperClient(S3Settings, file.Id.ToString(), filePath, file.S3UploadId);

                //update the current file upload id if there isn't one (done for repairing the error at start up that left these ids empty)
                if (file.S3UploadId == null)
                {
                    // Saving at once keeps the id in the profile, so a later resume's first pass
                    // can read this upload's progress.
                    file.S3UploadId = s3api.UploadId;
                    Profile.Instance.Data.Save();
                }

                var threadChunks = new Queue<UploadParameters>();
                var index = 1;
                // Parts cover the whole file from offset 0: Length 25,000,000 with ChunkSize
                // 10,000,000 gives part 1 at 0, part 2 at 10,000,000 and part 3 at 20,000,000. An
                // empty file queues no parts and goes straight to completion.
                for (long position = 0; position < file.Length; position += S3Settings.ChunkSize)
                {
                    threadChunks.Enqueue(new UploadParameters { Index = index, Position = position });
                    index += 1;
                }

                // The starting part count is kept for the retry limit, since the queue itself
                // shrinks and grows.
                var totalThreadChunks = threadChunks.Count;
                var retryCount = 0;


                // Rounds go on until the queue is empty or the transfer is no longer InProgress.
                while (tdvm.DetailStatus == TransferDetailStatus.InProgress && threadChunks.Count > 0)
                {
                    var handles = new List<Thread>();
                    // Take only looks at the head of the queue without removing anything; each
                    // thread receives its part when it is started below.
                    foreach (var el in threadChunks.Take(S3Settings.ConcurrentUploads))
                    {
                        handles.Add(new Thread(new ParameterizedThreadStart((data) =>
                        {
                            // Per-part tallies: bytes counted so far for this part, and the
                            // cumulative figure from the last callback.
                            var totalProcessedBytes = 0L;
                            var bytesDifference = 0L;

                            //capture the chunk that is being processed (will need this later if there is an issue with the upload)
                            var chunk = (UploadParameters)data;

                            try
                            {
                                // Blocks this worker until the part is sent; the callback reports
                                // cumulative bytes for the part.
                                s3api.UploadPart(chunk.Index, chunk.Position, (object s, Amazon.Runtime.StreamTransferProgressArgs e) =>
                                {
                                    //if we were aborted don't count this as processed bytes since we will reupload this chunk
                                    if (handles[chunk.ThreadId].ThreadState == System.Threading.ThreadState.Running)
                                    {
                                        if (tdvm.DetailStatus == TransferDetailStatus.InProgress)
                                        {
                                            // Only the growth since the last callback is added:
                                            // reports of 100, 250 and 400 bytes add 100, 150 and
                                            // 150.
                                            totalProcessedBytes += e.TransferredBytes - bytesDifference;

                                            //update this tranfer with the amount of bytes that were recently uploaded
                                            // (the part threads share these counters)
                                            lock (key)
                                            {
                                                tdvm.BytesTransferred += e.TransferredBytes - bytesDifference;
                                                this.ActiveBytesTransferred = tdvm.BytesTransferred;
                                                tdvm.BytesRecentlyTransferred += e.TransferredBytes - bytesDifference;
                                            }

                                            bytesDifference = e.TransferredBytes;
                                        }
                                        else
                                        {
                                            // Aborting its own thread raises ThreadAbortException
                                            // inside UploadPart, which the catch below treats as a
                                            // pause and does not requeue.
                                            handles[chunk.ThreadId].Abort(); //abort the thread because the transfer has been paused
                                        }
                                    }
                                });
                            }
                            catch(Exception ex)
                            {
                                if (!(ex is System.Threading.ThreadAbortException)) //if we get an abort from the thread then that means we paused the transfer and this is expected
                                {
                                    //a problem has occurred place the chunk back on the queue
                                    lock (key)
                                    {
                                        threadChunks.Enqueue(chunk);
                                        retryCount++;

                                        //remove the bytes we have sent since this chunk will need to be uploaded again
                                        tdvm.BytesTransferred -= totalProcessedBytes;
                                        ActiveBytesTransferred = tdvm.BytesTransferred;
                                        tdvm.BytesRecentlyTransferred -= totalProcessedBytes;
                                    }
                                }

                                return;
                            }
                        })));
                    }

                    if (tdvm.DetailStatus == TransferDetailStatus.InProgress) //if it is not in progress fail through to the clean up code below
                    {
                        for (var i = 0; i < handles.Count; i++)
                        {
                            // ThreadId must be set before Start, because the progress callback
                            // uses it to find its own thread in the list. Threads already started
                            // may requeue a failed part meanwhile, so the queue is locked.
                            lock (key)
                            {
                                threadChunks.Peek().ThreadId = i;
                                handles[i].Start(threadChunks.Dequeue());
                            }
                        }

                        foreach (var handle in handles)
                        {
                            // Waiting for every thread of the round means the retry check and the
                            // next round see all parts requeued by failures.
                            handle.Join();
                        }

                        // retryCount adds up failures over all rounds of this call, not per part.
                        if (retryCount > (MAX_TRIES * S3Settings.ConcurrentUploads) || retryCount > (MAX_TRIES * totalThreadChunks))
                        {
                            //the retryCount is too high or greater than the maximum number of tries per part (this is serious so we return to the calling function)
                            throw new Exception("The maximum number of retries was reached.");
                        }
                    }
                }

                // A pause during the rounds skips completion; the file keeps its Incomplete status
                // and its saved upload id for the next resume.
                if (tdvm.DetailStatus == TransferDetailStatus.InProgress)
                {
                    //all chunks have been sent now complete the upload
                    s3api.CompleteUpload();

                    //notify our API that this file has been completed and is ready to be put into an available state
                    ApiResponse<FinalizeFileResponse> result = api.FinalizeFile(transferId, file.Id);

                    if (result == null)
                    {
                        //If the file does not get put into an available state then that means an api error occurred which renderd us unable to mark the file complete.
                        throw new Exception("Unable to mark file as complete.");
                    }

                    // Set only after both the S3 completion and the API's file finalize have
                    // returned.
                    file.Status = "Complete";
                }
            }
            catch
            {
                // Every failure here, including the retry limit, pauses the view model and leaves
                // the file Incomplete; the exception is not passed on to DoTransfer.
                tdvm.DetailStatus = TransferDetailStatus.Paused;
                MessageBox.Show(string.Format("An unexpected error occurred while processing the file '{0}'. The transfer has been paused; please check your internet connection and resume the upload.", file.Name), "New Transfer");
                file.Status = "Incomplete";
            }
            finally
            {
                // The client is disposed on every exit, whether finished, paused or failed.
                if (s3api != null)
                {
                    s3api.Dispose();
                }
            }
        }
    }
}
