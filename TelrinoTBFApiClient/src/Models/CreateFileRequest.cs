/*
 * Request model that wraps a single FileRequest as its only property.
 */
using System;
using System.Runtime.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract]
    public class CreateFileRequest
    {
        public FileRequest FileRequest { get; set; }
    }
}
