/*
 * User model serialized as User, carrying only a confirmation code Guid; LoginResponse nests it as
 * User.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "User")]
    [XmlType(TypeName = "User")]
    public class UserConfirmationResponse
    {
        public Guid ConfirmationCode { get; set; }
    }
}
