using System;

namespace Telrino.TBF.WinClientWPF.Models
{
    /// <summary>
    /// A file of a ServerTransfer, mapped from FileDetailResponse.
    /// </summary>
    public class ServerFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public long Size { get; set; }
        public int DownloadCount { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string ApiUploadUrl { get; set; }
    }
}
