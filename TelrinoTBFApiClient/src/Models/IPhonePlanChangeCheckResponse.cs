/*
 * Plan change check model serialized as PlanChangeCheck; its two dates are nullable and may be
 * absent, and StorageQuotaChecks holds DowngradeQuotaResponse entries and stays null until
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "PlanChangeCheck")]
    [XmlType(TypeName = "PlanChangeCheck")]
    public class IPhonePlanChangeCheckResponse
    {
        public DateTime? PlanEndDateCheck { get;set; }
        public DateTime? ProratedDate { get;set; }
        public Int32 ProratedDays { get;set; }
        public String PlanDetails { get; set; }
        public Boolean IsRecurring { get; set; }
        public List<DowngradeQuotaResponse> StorageQuotaChecks { get; set; }
    }
}
