/*
 * Account setting model serialized as AccountSetting; its single text field holds a personal
 * dropbox name.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract(Name = "AccountSetting")]
    [XmlType(TypeName = "AccountSetting")]
    public class AccountSettingResponse
    {
        public String PersonalDropboxName { get; set; }
    }
}
