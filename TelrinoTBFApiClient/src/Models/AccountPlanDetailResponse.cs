using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    /// <summary>
    /// The plan an account is on, as AccountDetailResponse.AccountPlan.
    /// </summary>
    [Serializable]
    [DataContract(Name = "AccountPlan")]
    [XmlType(TypeName = "AccountPlan")]
    public class AccountPlanDetailResponse
    {
    }
}
