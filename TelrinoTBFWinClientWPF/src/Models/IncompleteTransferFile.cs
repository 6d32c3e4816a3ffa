using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Telrino.TBF.WinClientWPF.Util;

namespace Telrino.TBF.WinClientWPF.Models
{
    /// <summary>
    /// One file of a transfer being sent, saved with its IncompleteTransfer so the upload can
    /// resume: a plain file is read from Path, a folder is zipped into isolated storage first.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "IncompleteTransferFile")]
    public class IncompleteTransferFile : INotifyPropertyChanged
    {
        private long _size;
        private bool _calculating;
        private int _percentComplete;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public IncompleteTransferFile()
        {
            TypeStorage = FileLocation.Path;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public FileLocation TypeStorage { get; set; }
        /// <summary>
        /// "Incomplete", "Complete" or "Available", as the service names them.
        /// </summary>
        public string Status { get; set; }
        public bool IsStarted { get; set; }
        public string ApiUploadURL { get; set; }
        public string S3UploadId { get; set; }
        /// <summary>
        /// The local file's length, read when the upload runs.
        /// </summary>
        public long Length { get; set; }
        /// <summary>
        /// The first byte still to send.
        /// </summary>
        public long Start { get; set; }

        public long Size
        {
            get { return _size; }
            set { _size = value; OnPropertyChanged("Size"); }
        }

        /// <summary>
        /// True while a folder is still being zipped, so its size is not known yet.
        /// </summary>
        public bool Calculating
        {
            get { return _calculating; }
            set { _calculating = value; OnPropertyChanged("Calculating"); }
        }

        public int PercentComplete
        {
            get { return _percentComplete; }
            set { _percentComplete = value; OnPropertyChanged("PercentComplete"); }
        }

        [XmlIgnore]
        public ZipHandler ZipHandler { get; set; }

        /// <summary>
        /// Matches an entry with the same name as file.
        /// </summary>
        public static Predicate<IncompleteTransferFile> FindPredicate(IncompleteTransferFile file)
        {
            return f => f.Name == file.Name;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
