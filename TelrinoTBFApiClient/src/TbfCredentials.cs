/*
 * Holds one caller's login data for the service, either an email and password or an API token,
 * with an optional API key and API version. TbfRequest reads the token, key and version and turns
 * each set value into a request header; the email and password are only exposed as a network
 * credential.
 */
using System;

using System.Net;

namespace Telrino.TBF.ApiClient
{
    public class TbfCredentials
    {
        private string email;
        private string password;
        private Guid apiToken;
        private Guid apiKey;
        private string apiVersion;

        public Guid ApiToken
        {
            get { return apiToken; }
            set { apiToken = value; }
        }

        public Guid ApiKey
        {
            get { return apiKey; }
            set { apiKey = value; }
        }

        public string ApiVersion
        {
            get { return apiVersion; }
            set { apiVersion = value; }
        }

        public TbfCredentials(string email, string password)
        {
            this.email = email;
            this.password = password;
        }

        /// <summary>
        /// Key and version stay unset here and are given afterwards through their properties.
        /// </summary>
        public TbfCredentials(Guid apiToken)
        {
            this.apiToken = apiToken;
        }

        public TbfCredentials()
        {

        }

        /// <summary>
        /// Builds a new credential on each read; after the token or empty constructor, both email
        /// and password are null.
        /// </summary>
        public ICredentials NetworkCredential
        {
            get { return new NetworkCredential(email, password); }
        }
    }
}
