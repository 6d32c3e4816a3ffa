/*
 * Three version models, all serialized as VersionInfo, each holding a version number as text.
 * WindowsAppVersionResponse and CLIClientVersionResponse add an UpgradeUrl and have identical
 * fields, yet they stay separate classes, so one can change without the other.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{ 
    [Serializable]
    [DataContract(Name = "VersionInfo")]
    [XmlType(TypeName = "VersionInfo")]
    public class VersionInfoResponse
    {
        public String VersionNumber { get; set; }
    }

    [Serializable]
    [DataContract(Name = "VersionInfo")]
    [XmlType(TypeName = "VersionInfo")]
    public class WindowsAppVersionResponse
    {
        public String VersionNumber { get; set; }
        public String UpgradeUrl { get; set; }
    }

    [Serializable]
    [DataContract(Name = "VersionInfo")]
    [XmlType(TypeName = "VersionInfo")]
    public class CLIClientVersionResponse
    {
        public String VersionNumber { get; set; }
        public String UpgradeUrl { get; set; }
    }
}
