/*
 * Plan model serialized as Plan, like PlanResponse, holding a tier as text and a period count.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "Plan")]
    [XmlType(TypeName = "Plan")]
    public class IPhonePlanResponse
    {
        public String PlanTier { get; set; }
        public Int32 NumPeriods { get; set; }
    }
}
