/*
 * Models for fetching download links for a transfer. DownloadUrlTransferResponse maps a transfer
 * GUID to its files, and each file pairs its own GUID with a URL. DownloadUrlFileRequest carries
 * the transfer password.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    /// <summary>
    /// The contract and XML names "Transfer" and "File" replace the class names in serialized form.
    /// </summary>
    [Serializable, DataContract(Name = "Transfer")]
    [XmlType(TypeName = "Transfer")]
    public class DownloadUrlTransferResponse
    {
        public Guid TransferId { get; set; }
        public List<DownloadUrlFileResponse> Files { get; set; }
    }

    [Serializable, DataContract(Name = "File")]
    [XmlType(TypeName = "File")]
    public class DownloadUrlFileResponse
    {
        public Guid FileId { get; set; }
        public string DownloadUrl { get; set; }
    }

    [Serializable, DataContract]
    public class DownloadUrlFileRequest
    {
        public string TransferPassword { get; set; }
    }
}
