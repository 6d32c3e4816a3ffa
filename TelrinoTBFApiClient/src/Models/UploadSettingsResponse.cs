/*
 * Upload settings model serialized as UploadSettings, with flags for notification, sender and
 * password, the password text, file expiry days and a preferred data center location id.
 */
using System;
using System.Runtime.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "UploadSettings")]
    [System.Xml.Serialization.XmlType(TypeName = "UploadSettings")]
    public class UploadSettingsResponse
    {
        public Boolean DownloadNotification { get; set; }
        public Boolean SendEmailFromMe { get; set; }
        public Boolean RequirePassword { get; set; }
        public String Password { get; set; }
        public Int32 FileExpirationDays { get; set; }
        public Int32 PreferredDataCenterLocationId { get; set; }
    }
}
