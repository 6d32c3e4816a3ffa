/*
 * Request models for creating an account. CreateAccountRequest bundles the account's card and
 * billing details, the user, a plan rate id and a coupon code. AccountRequest holds the card
 * fields and the billing address.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable, DataContract]
    public class CreateAccountRequest
    {
        public AccountRequest Account { get; set; }
        public UserRequest User { get; set; }
        public int PlanRateId { get; set; }
        public string CouponCode { get; set; }
    }

    /// <summary>
    /// Both the data-contract name and the XML type name are set to "Account", so this class
    /// serializes under that element name rather than the class name.
    /// </summary>
    [Serializable, DataContract(Name = "Account")]
    [XmlType(TypeName = "Account")]
    public class AccountRequest
    {
        public string CCFirstName { get; set; }
        public string CCLastName { get; set; }
        public int CCType { get; set; }
        public string CCNumber { get; set; }
        public int CCExpMonth { get; set; }
        public int CCExpYear { get; set; }
        public string CCSecurityCode { get; set; }
        public string BillingAddressLine1 { get; set; }
        public string BillingAddressLine2 { get; set; }
        public string BillingAddressCity { get; set; }
        public string BillingAddressState { get; set; }
        public string BillingAddressZip { get; set; }
        public string BillingAddressCountry { get; set; }
        public string CompanyName { get; set; }
    }
}
