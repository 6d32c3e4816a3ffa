/*
 * Website model serialized as Website that carries the API base URL as text.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "Website")]
    [XmlType(TypeName = "Website")]
    public class WebsiteResponse
    {
        public String ApiBaseURL { get; set; }
    }
}
