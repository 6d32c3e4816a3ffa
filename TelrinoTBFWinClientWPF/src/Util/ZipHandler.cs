/*
 * Zips the folder at the entry's Path into the caller's stream, storing its entries under
 * _folderName. Start reports progress per entry into the file entry, and Cancel, called from
 * another thread, sets a flag that the save checks at its next progress event.
 */
using System;
using System.IO;
using Ionic.Zip;
using Telrino.TBF.WinClientWPF.Models;

namespace Telrino.TBF.WinClientWPF.Util
{
    /// <summary>
    /// Zips the folder at a file entry's Path into a stream, keeping the entry's PercentComplete;
    /// Start blocks, so it is run in the background, and Cancel stops it.
    /// </summary>
    public class ZipHandler
    {
        private readonly string _folderName;
        private readonly IncompleteTransferFile _file;
        private readonly Stream _stream;
        /// <summary>
        /// Volatile because Cancel writes it on another thread while Start reads it inside the
        /// progress handler.
        /// </summary>
        private volatile bool _cancelled;

        public ZipHandler(string folderName, IncompleteTransferFile file, Stream stream)
        {
            _folderName = folderName;
            _file = file;
            _stream = stream;
        }

        public void Start()
        {
            try
            {
                using (var zip = new ZipFile())
                {
                    zip.AddDirectory(_file.Path, _folderName);
                    zip.SaveProgress += (sender, e) =>
                    {
                        e.Cancel = _cancelled;
                        if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry && e.EntriesTotal > 0)
                        {
                            // Integer share of entries written: 3 of 4 saved gives 75.
                            _file.PercentComplete = 100 * e.EntriesSaved / e.EntriesTotal;
                        }
                    };
                    zip.Save(_stream);
                }
            }
            catch (Exception e)
            {
                // Any failure is only logged and Start returns normally, so the caller cannot tell
                // it from a finished zip.
                Console.WriteLine("Zipping " + _file.Path + " stopped: " + e.Message);
            }
        }

        public void Cancel()
        {
            _cancelled = true;
        }
    }
}
