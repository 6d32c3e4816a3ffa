/*
 * Upgrade request with a plan rate id, a field PlanResponse also carries, and a period count.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract]
    public class UpgradeAccountRequest
    {
        public Int32 PlanRateId { get; set; }
        public Int32 NumPeriods { get; set; }
    }
}
