/*
 * Detailed file model serialized as File and listed in TransferDetailResponse.Files; its fields
 * match CreateFileResponse one for one, including ApiUploadUrl, and its 64-bit Size holds values
 * beyond the Int32 range.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "File")]
    [XmlType(TypeName = "File")]
    public class FileDetailResponse
    {
        public Guid FileId { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public String FileStatus { get; set; }
        public Int32 DownloadCount { get; set; }
        public Int64 Size { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public String ApiUploadUrl { get; set; }
    }
}
