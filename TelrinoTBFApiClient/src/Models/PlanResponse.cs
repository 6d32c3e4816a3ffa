/*
 * Plan model serialized as Plan, holding a rate, a period, a rate id and the plan's limits. Most
 * properties carry a Plan prefix in code that the serialized form drops. Each marked property gets
 * the same name from DataMember for data contract serialization and from XmlElement for
 * XmlSerializer, so both formats agree on the names.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "Plan")]
    [XmlType(TypeName = "Plan")]
    public class PlanResponse
    {
        public String PlanName { get; set; }
        public Double Rate { get; set; }
        public Int32 Period { get; set; }
        public Int32 PlanRateId { get; set; }
        /// <summary>
        /// The serialized name StorageSpace maps to PlanStorageSpace, so an element named
        /// PlanStorageSpace in a payload would not bind to this property.
        /// </summary>
        [DataMember(Name = "StorageSpace")]
        [XmlElement(ElementName = "StorageSpace")]
        public Int64 PlanStorageSpace { get; set; }
        [DataMember(Name = "MaxDownloads")]
        [XmlElement(ElementName = "MaxDownloads")]
        public Int32 PlanMaxDownloads { get; set; }
        [DataMember(Name = "ExpirationDays")]
        [XmlElement(ElementName = "ExpirationDays")]
        public Int32 PlanExpirationDays { get; set; }
        [DataMember(Name = "MaxUploadSize")]
        [XmlElement(ElementName = "MaxUploadSize")]
        public Int64 PlanMaxUploadSize { get; set; }
        [XmlElement(ElementName = "PersonalDropbox")]
        [DataMember(Name = "PersonalDropbox")]
        public Boolean PlanPersonalDropbox { get; set; }
        [XmlElement(ElementName = "PrivateLabelDropbox")]
        [DataMember(Name = "PrivateLabelDropbox")]
        public Boolean PlanPrivateLabelDropbox { get; set; }
        [XmlElement(ElementName = "MobileStorageSpace")]
        [DataMember(Name = "MobileStorageSpace")]
        public Int64 PlanMobileStorageSpace { get; set; }
        [DataMember(Name = "MobileMaxUploadSize")]
        [XmlElement(ElementName = "MobileMaxUploadSize")]
        public Int64 PlanMobileMaxUploadSize { get; set; }
        [XmlElement(ElementName = "MobileExpirationDays")]
        [DataMember(Name = "MobileExpirationDays")]
        public Int32 PlanMobileExpirationDays { get; set; }
        /// <summary>
        /// PlanPlanTier is read and written as PlanTier, the same name IPhonePlanResponse uses for
        /// its own tier property.
        /// </summary>
        [DataMember(Name = "PlanTier")]
        [XmlElement(ElementName = "PlanTier")]
        public String PlanPlanTier { get; set; }
        /// <summary>
        /// Here the serialized name equals the property name, PlanMaxRecipients, unlike every other
        /// renamed member in this class.
        /// </summary>
        [XmlElement(ElementName = "PlanMaxRecipients")]
        [DataMember(Name = "PlanMaxRecipients")]
        public Int32 PlanMaxRecipients { get; set; }
        [XmlElement(ElementName = "MaxFiles")]
        [DataMember(Name = "MaxFiles")]
        public Int32 PlanMaxFiles { get; set; }       
    }
}
