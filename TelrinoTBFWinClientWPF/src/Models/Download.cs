/*
 * Holds the state of one download that is saved and shown in the downloads list. The progress and
 * display properties raise PropertyChanged from their setters so bound views update. The identity,
 * type and password properties are plain and raise nothing when changed. The event is kept out of
 * binary serialization, so listeners are not saved with the object.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Telrino.TBF.WinClientWPF.Models
{
    /// <summary>
    /// What a file download and a transfer download share; saved in the downloads list so a
    /// download can resume after a restart.
    /// </summary>
    [Serializable]
    public class Download : IDownload, INotifyPropertyChanged
    {
        private string _name;
        private long _totalBytes;
        private long _bytesTransferred;
        private int _progressPercentage;
        private DownloadStatus _status;
        private string _path;

        /// <summary>
        /// field: targets the event's backing delegate field, so subscribers such as views are not
        /// serialized along with the download.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// XML serialization creates instances through this public parameterless constructor.
        /// </summary>
        public Download()
        {
        }

        public Guid Id { get; set; }
        public DownloadType Type { get; set; }
        public bool Stopped { get; set; }
        /// <summary>
        /// The transfer password, encrypted with SecureUtil, once the user has given it.
        /// </summary>
        public string Password { get; set; }
        public bool PasswordProtected { get; set; }
        public Guid UserConfirmationCode { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public long TotalBytes
        {
            get { return _totalBytes; }
            set { _totalBytes = value; OnPropertyChanged("TotalBytes"); }
        }

        public long BytesTransferred
        {
            get { return _bytesTransferred; }
            set { _bytesTransferred = value; OnPropertyChanged("BytesTransferred"); }
        }

        public int ProgressPercentage
        {
            get { return _progressPercentage; }
            set { _progressPercentage = value; OnPropertyChanged("ProgressPercentage"); }
        }

        public DownloadStatus Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; OnPropertyChanged("Path"); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot turn the call into a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
