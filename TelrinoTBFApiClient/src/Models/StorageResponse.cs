/*
 * Storage model serialized as Storage that groups StorageQuotaResponse entries with StorageSummary
 * items; each list is null until set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "Storage")]
    [XmlType(TypeName = "Storage")]
    public class StorageResponse
    {
        public List<StorageQuotaResponse> StorageQuotas { get; set; }
        public List<StorageSummary> StorageSummaries { get; set; }
    }
}
