/*
 * Quota entry serialized as StorageQuota: a device type as text with 64-bit space, used and free
 * amounts; StorageResponse lists these.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "StorageQuota")]
    [XmlType(TypeName = "StorageQuota")]
    public class StorageQuotaResponse
    {
        public String UploadDeviceType { get; set; }
        public Int64 StorageSpace { get; set; }
        public Int64 StorageUsed { get; set; }
        public Int64 StorageFree { get; set; }
    }
}
