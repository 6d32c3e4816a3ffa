/*
 * Request model carrying crash data as a single text field.
 */
using System;
using System.Runtime.Serialization;

namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [DataContract]
    public class CreateCrashRequest
    {
        public String CrashData { get; set; }
    }
}
