/*
 * Serializable download model that adds an API download URL to Download. Its XML root element is
 * named File.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace Telrino.TBF.WinClientWPF.Models
{
    [Serializable]
    [XmlRootAttribute("File")]
    public class FileDownload : Download
    {
        private string _apiDownloadUrl;
        public string ApiDownloadUrl
        {
            get
            {
                return _apiDownloadUrl;
            }
            set
            {
                _apiDownloadUrl = value;
                // The string must match the property name, or listeners keyed on that name miss
                // the change.
                OnPropertyChanged("ApiDownloadUrl");
            }
        }

        public FileDownload()
        { }
    }
}
