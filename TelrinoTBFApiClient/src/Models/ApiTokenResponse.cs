/*
 * Token model serialized as ApiToken that pairs two Guid values; LoginResponse nests it as its
 * ApiToken property.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "ApiToken")]
    [XmlType(TypeName = "ApiToken")]
    public class ApiTokenResponse
    {
        public Guid ApiTokenId { get; set; }
        public Guid UserConfirmationCode { get; set; }
    }
}
