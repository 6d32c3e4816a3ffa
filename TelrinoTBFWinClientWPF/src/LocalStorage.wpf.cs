/*
 * Wraps a per-user, per-assembly isolated storage store and offers file and folder operations on
 * it. Transfer files live in a folder named after the transfer's Guid and are addressed as the
 * Guid string, a backslash, then the file name. MoveTransferFile moves files out of the folder
 * named by Guid.Empty into that transfer folder, creating the folder first when it is missing.
 * Several methods catch storage errors and only write them to the console, so the caller gets
 * false or nothing back instead of an exception. The store is opened in the constructor and closed
 * by Dispose, so every operation has to run before disposal.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Permissions;

using Ionic.Zip;
using Microsoft.VisualBasic.FileIO;
using Telrino.TBF.WinClientWPF.Properties;


namespace Telrino.TBF.WinClientWPF
{
    /// <summary>
    /// Handles storage of transfer files in isolated storage.
    /// Every transfer is given its own folder named after the transferId.
    /// </summary>
    public class LocalStorage : IDisposable
    {         
        /// <summary>
        /// Opened once in the constructor and shared by every method. It is public, so outside code
        /// can use the same store, and Dispose(true) closes it.
        /// </summary>
        public IsolatedStorageFile isoStore;

        /// <summary>
        /// Set on the first Dispose call, so the store is closed at most once.
        /// </summary>
        private bool disposed = false; 

        public LocalStorage()
        {
            try
            {
                // The store is scoped to the current user and the calling assembly. A failure is
                // logged and rethrown with its original stack trace, so no instance exists without
                // a store.
                isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered exception while attempting get user and assembly store: "+e.Message);
                throw;
            }
        }
        /// <summary>
        /// Writes the byte count to the console only for the event raised before each entry is
        /// extracted. Other event types are ignored.
        /// </summary>
        private void zip_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry)
            {
                Console.WriteLine(e.BytesTransferred);
            }
        }

        /// <summary>
        /// Works like the extract handler, but for the event raised before each entry is written
        /// during a save.
        /// </summary>
        private void zip_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
            {
                Console.WriteLine(e.BytesTransferred);
            }
        }

        public void Create(string fileName)
        {
            // CreateNew throws if the file already exists, so this only makes a new empty file and
            // never truncates an existing one.
            using (IsolatedStorageFileStream iso =
                        new IsolatedStorageFileStream(fileName,
                        FileMode.CreateNew, FileAccess.Write, FileShare.None, isoStore))
            {
                using (StreamWriter sw = new StreamWriter(iso))
                {
                    sw.Write("");
                }
            }
        }
        public bool Exists(string fileName)
        {
            try
            {
                // Any error, such as an invalid path or a closed store, comes back as false, so
                // false does not prove the file is absent.
                return isoStore.FileExists(fileName);
            }
            catch(Exception) 
            {
                return false;
            }
        }

        public void DeleteFile(Guid transferId, string fileName)
        {
           // Builds the same transfer-folder path as the other methods: the Guid string, a
           // backslash, then the file name.
           DeleteFile(transferId.ToString()+"\\"+fileName); 
        }
        public void DeleteFile( string fileName)
        {
            try
            {
                // Only IsolatedStorageException is swallowed, so a storage failure here is silent.
                // Other exception types still reach the caller.
                isoStore.DeleteFile(fileName); 
            }
            catch (IsolatedStorageException)
            {
            }
            
        }
        public void WriteToFile(string fileName, string value)
        {
            // FileMode.Create overwrites an existing file, so value replaces all of its previous
            // content.
            using (IsolatedStorageFileStream iso =
                      new IsolatedStorageFileStream(fileName,
                      FileMode.Create, isoStore))
            {
                using (StreamWriter sw = new StreamWriter(iso))
                {
                    sw.Write(value);
                }
            }
        }
        public string ReadFromFile(string fileName)
        {
            string value = string.Empty;
            // FileMode.Open throws if the file is missing. FileShare.Read lets other readers open
            // the file at the same time.
            using (IsolatedStorageFileStream iso =
                    new IsolatedStorageFileStream(fileName,
                    FileMode.Open, FileAccess.Read, FileShare.Read, isoStore))
            {
                using (StreamReader sr = new StreamReader(iso))
                {
                    // The whole file is returned as one string, and an empty file gives an empty
                    // string.
                    string line = sr.ReadToEnd();
                    value = line.ToString();
                }
            }
            return value;
        }
     
        public byte[] IsoReadByteArrayFromFile(Guid transferId, string fileName)
        {
            byte[] _buffer;
            string _Path = transferId.ToString() + "\\" + fileName;
            using (IsolatedStorageFileStream iso =
                    new IsolatedStorageFileStream(_Path,
                    FileMode.Open, FileAccess.Read, FileShare.Read, isoStore))
            {
                // The buffer is sized from the stream length, so the whole file is loaded into
                // memory as one array.
                _buffer = new byte[iso.Length];
                iso.Read(_buffer, 0, _buffer.Length);
            }
            return _buffer;
        }

        public long GetFileLength(Guid transferId, string fileName)
        {
            long len=0;
            string _Path = transferId.ToString() + "\\" + fileName;
            using (IsolatedStorageFileStream iso =
                    new IsolatedStorageFileStream(_Path,
                    FileMode.Open, FileAccess.Read, FileShare.Read, isoStore))
            {
                // The file is opened only to read its length, and a missing file throws because of
                // FileMode.Open.
                len = iso.Length;
            }
            return len;
        }


        public string GetDirectoryPhysicalPath(Guid transferId, string fileName)
        {
            try
            {
                using (IsolatedStorageFileStream iso =
                        new IsolatedStorageFileStream(transferId + "\\" + fileName, FileMode.Open, isoStore))
                {
                    // Reads the full physical path of the file from the stream's non-public
                    // m_FullPath field through reflection. The file must already exist because of
                    // FileMode.Open.
                    string location = iso.GetType().GetField("m_FullPath", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(iso).ToString();
                    return location;
                }
            }
            catch (IsolatedStorageException e)
            {
                // Only IsolatedStorageException is wrapped, and the original is kept as the inner
                // exception.
                throw new Exception("An error occurred while reading the isolated storage file location. Exception message: " + e.Message, e);
            }
        }

        public void MakeDirectory(Guid TransferId)
        {
            try
            {
                IsolatedStorageFilePermission isp_StorageFilePermission = 
                    new IsolatedStorageFilePermission(PermissionState.Unrestricted);
                // Demand throws a SecurityException when the caller lacks unrestricted isolated
                // storage permission. That exception is not caught here, unlike storage errors,
                // which are only logged.
                isp_StorageFilePermission.Demand();

                // Named by the Guid string so it matches the paths the other methods build.
                isoStore.CreateDirectory(TransferId.ToString());
            }
            catch (IsolatedStorageException e) 
            {
                 Console.WriteLine("Error creating directory in isolated storage "+e.Message);
            }
        }

        public void MoveTransferFile( Guid transferId, string fileName)
        {
            string From, To;
            Guid EmptyGuid = System.Guid.Empty;
            
            // Source and destination keep the same file name; only the folder changes, from the
            // Guid.Empty folder to the transfer's folder.
            From = EmptyGuid.ToString() + "\\" + fileName;
            To = transferId.ToString() + "\\" + fileName;

            try {
                // create the directory that will contain the files if it does not already exist                
                if (!IsoDirectoryExists(transferId))
                {
                    // Created first because the destination path sits inside this folder.
                    MakeDirectory(transferId);
                }
                isoStore.MoveFile(From, To);
            }
            catch (Exception e) {
                // Any failure is logged and swallowed, so callers cannot tell whether the move
                // happened.
                Console.WriteLine("Exception moving transfer "+e.Message);  
            }
        }

        public FileStream GetStream(Guid transferId, string fileName)
        {
            
            IsolatedStorageFilePermission isp_StorageFilePermission = new IsolatedStorageFilePermission(PermissionState.Unrestricted);
            isp_StorageFilePermission.Demand();
            
            
            // The caller owns the returned stream and must dispose it. FileMode.Create truncates
            // an existing file, FileShare.None blocks other opens until the stream is closed, and
            // the transfer folder must already exist.
            IsolatedStorageFileStream stream = new IsolatedStorageFileStream(transferId.ToString() + "\\" + fileName,
                FileMode.Create, FileAccess.Write, FileShare.None, isoStore); 

            return stream; 
        }

        public void RemoveTransferFiles(Guid TransferId)
        {
            // Matches every file directly inside the transfer folder.
            string _Pattern = TransferId.ToString() + "\\*"; 
            try
            {
                if (isoStore.DirectoryExists(TransferId.ToString()))
                {
                    // GetFileNames returns bare names, so the folder prefix is added back before
                    // each delete.
                    string[] myfiles = isoStore.GetFileNames(_Pattern);
                    if (myfiles.Length > 0)
                    {
                        for (int i = 0; i < myfiles.Length; i++)
                        {
                            isoStore.DeleteFile(TransferId.ToString()+"\\" +myfiles[i]);
                        }
                        myfiles = isoStore.GetFileNames(_Pattern);
                    }

                    // Files are deleted first because DeleteDirectory fails on a non-empty folder.
                    // Subfolders are not removed, and any failure is only logged.
                    isoStore.DeleteDirectory(TransferId.ToString());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            } 
        }

        /// <summary>
        /// Sugar around IsoDirectoryExists(string directory)
        /// </summary>
        /// <param name="TransferId"></param>
        /// <returns></returns>
        public bool IsoDirectoryExists(Guid TransferId)
        {
            return IsoDirectoryExists(TransferId.ToString()); 
        }

        /// <summary>
        /// Checks if the directory exists or not. 
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public bool IsoDirectoryExists(string directory)
        {
            try
            {
                // Storage errors are logged and reported as false, the same as a missing folder.
                // Other exception types propagate to the caller.
                if (isoStore.DirectoryExists(directory))
                {
                    return true;
                }

                return false;
            }
            catch (System.IO.IsolatedStorage.IsolatedStorageException ex)
            {
                Console.WriteLine(ex.Message);
            }

            return false;
        }

 

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only an explicit Dispose closes the store. The finalizer path skips it because
                // the store may already have been finalized.
                if (disposing)
                {
                    if (null != isoStore)
                    {
                        isoStore.Close();
                    }
                }
                // Note disposing has been done.
                disposed = true;
            }
        }

        ~LocalStorage()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization.
            Dispose(false);
        }

        /// <summary>
        /// Implementation of Idisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
    }
}
