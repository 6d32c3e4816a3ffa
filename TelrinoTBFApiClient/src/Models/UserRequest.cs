using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    /// <summary>
    /// The first user of a new account, as CreateAccountRequest.User.
    /// </summary>
    [Serializable]
    [DataContract(Name = "User")]
    [XmlType(TypeName = "User")]
    public class UserRequest
    {
    }
}
