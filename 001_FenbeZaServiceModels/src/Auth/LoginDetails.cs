/*
 * Carries login credentials (an email and password) with an API key and app instance Guid,
 * serialized under the short names its attributes set.
 */
using System;
using System.Runtime.Serialization;

namespace FenbeZa.ServiceModels.Auth
{
    [DataContract(Name = "loginDtls")]
    public class LoginDetails
    {
        [DataMember(Name = "apiKey")]
        public string APIKey;

        [DataMember(Name = "appInstId")]
        public Guid AppInstanceId;

        [DataMember(Name = "eml")]
        public string Email;

        [DataMember(Name = "pwd")]
        public string Password;

        public LoginDetails()
        {
        }

        /// <summary>
        /// Takes the API key last, unlike AuthDetails, so misordered string arguments still
        /// compile.
        /// </summary>
        public LoginDetails(Guid appInstanceId, string email, string password, string apiKey)
        {
            AppInstanceId = appInstanceId;
            Email = email;
            Password = password;
            APIKey = apiKey;
        }
    }
}
