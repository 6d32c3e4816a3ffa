/*
 * Models the account summary response: a list of storage usage entries, each holding transfer
 * count, file count and storage size for one pair of transfer type and upload device type.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Telrino.TBF.ApiClient.Models
{
    /// <summary>
    /// Usage for one transfer type and upload device type.
    /// </summary>
    public class StorageSummary
    {
        public String TransferType { get; set; }
        public String UploadDeviceType { get; set; }
        public int TransferCount { get; set; }
        public int FileCount { get; set; }
        public long StorageSize { get; set; }
    }

    /// <summary>
    /// Both the data contract and the XML serializer name this type AccountSummary rather than by
    /// its class name.
    /// </summary>
    [Serializable, DataContract(Name = "AccountSummary")]
    [XmlType(TypeName = "AccountSummary")]
    public class AccountSummaryResponse
    {
        public List<StorageSummary> StorageSummaries { get; set; }
    }
}
