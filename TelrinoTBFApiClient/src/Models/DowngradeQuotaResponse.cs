/*
 * Quota model serialized as StorageQuota, like StorageQuotaResponse; IPhonePlanChangeCheckResponse
 * lists these as its StorageQuotaChecks.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "StorageQuota")]
    [XmlType(TypeName = "StorageQuota")]
    public class DowngradeQuotaResponse
    {
        public String UploadDeviceType { get; set; }
        public Int64 StorageExcess { get; set; }
    }
}
