using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    /// <summary>
    /// A user of an account, as listed in AccountDetailResponse.Users.
    /// </summary>
    [Serializable]
    [DataContract(Name = "User")]
    [XmlType(TypeName = "User")]
    public class UserResponse
    {
    }
}
