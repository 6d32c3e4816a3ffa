using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    /// <summary>
    /// One upload server (data center) a transfer can be stored in; Name is what a location list
    /// shows.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Location")]
    [XmlType(TypeName = "Location")]
    public class LocationResponse
    {
        public Int32 LocationId { get; set; }
        public String Name { get; set; }
    }
}
