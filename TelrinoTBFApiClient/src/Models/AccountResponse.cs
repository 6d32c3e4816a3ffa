/*
 * Compact account model, serialized under the name Account, the same name AccountDetailResponse
 * uses for its fuller set of fields.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "Account")]
    [XmlType(TypeName="Account")]
    public class AccountResponse
    {
        public String CompanyName { get; set; }
        public Boolean IsRecurring { get; set; }
        public String AccountStatus { get; set; }
    }
}
