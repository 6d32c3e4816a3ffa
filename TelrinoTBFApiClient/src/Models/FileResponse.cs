/*
 * File model serialized as File, the name CreateFileResponse, FileDetailResponse and
 * FinalizeFileResponse also use; unlike the first two of these, it has no ApiUploadUrl.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "File")]
    [XmlType(TypeName = "File")]
    public class FileResponse
    {
        public Guid FileId { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public String FileStatus { get; set; }
        public Int32 DownloadCount { get; set; }
        public Int64 Size { get; set; }
        public DateTime CreatedDateTime { get; set; }
    }
}
