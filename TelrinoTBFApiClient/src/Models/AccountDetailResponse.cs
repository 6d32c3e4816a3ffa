/*
 * Account data model that adds a nested user list and plan object to the fields AccountResponse
 * holds; both types serialize under the name Account.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "Account")]
    [XmlType(TypeName = "Account")]
    public class AccountDetailResponse
    {
        public String CompanyName { get; set; }
        public String AccountStatus { get; set; }
        public Boolean IsRecurring { get; set; }
        public List<UserResponse> Users { get; set; }
        public AccountPlanDetailResponse AccountPlan { get; set; }
    }
}
