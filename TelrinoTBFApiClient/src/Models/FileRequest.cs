/*
 * Request-side file model with a name, a 64-bit size and a description, used by CreateFileRequest
 * and CreateTransferRequest.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract]
    public class FileRequest
    {
        public String Name { get; set; }
        public Int64 Size { get; set; }
        public String Description { get; set; }
    }
}
