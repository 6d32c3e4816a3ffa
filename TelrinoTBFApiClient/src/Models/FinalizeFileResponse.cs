/*
 * Model serialized as File that declares no properties, so an instance carries no data.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "File")]
    [XmlType(TypeName = "File")]
    public class FinalizeFileResponse
    {
    }
}
