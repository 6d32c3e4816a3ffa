/*
 * Login request model carrying an email and a password as text.
 */
using System;
namespace Telrino.TBF.ApiClient.Models
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class LoginRequest
    {
        public String Email { get; set; }
        public String Password { get; set; }
    }
}
