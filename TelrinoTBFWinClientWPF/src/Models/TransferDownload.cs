using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Telrino.TBF.WinClientWPF.Models
{
    /// <summary>
    /// A whole transfer downloaded into one folder, one file after another.
    /// </summary>
    [Serializable]
    [XmlRoot("Transfer")]
    public class TransferDownload : Download
    {
        public TransferDownload()
        {
            Type = DownloadType.Transfer;
            FileDownloads = new List<FileDownload>();
        }

        public List<FileDownload> FileDownloads { get; set; }

        /// <summary>
        /// The user's own transfer, which downloads without its password.
        /// </summary>
        public bool OwnedByUser { get; set; }
    }
}
