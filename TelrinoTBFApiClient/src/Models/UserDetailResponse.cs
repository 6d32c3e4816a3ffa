using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    /// <summary>
    /// The signed-in user with the defaults a new transfer starts from.
    /// </summary>
    [Serializable]
    [DataContract(Name = "User")]
    [XmlType(TypeName = "User")]
    public class UserDetailResponse
    {
        public String Name { get; set; }
        public String Email { get; set; }
        public UploadSettingsResponse UploadSettings { get; set; }
    }
}
