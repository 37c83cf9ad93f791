/*
 * Bundles an API key with user and app instance Guids for serialization under the short contract
 * and member names set by its attributes.
 */
using System;
using System.Runtime.Serialization;

namespace FenbeZa.ServiceModels.Auth
{
    [DataContract(Name = "authDtls")]
    public class AuthDetails
    {
        [DataMember(Name = "apiKey")]
        public string APIKey;

        /// <summary>
        /// Unset Guids stay Guid.Empty.
        /// </summary>
        [DataMember(Name = "usrId")]
        public Guid UserId;

        [DataMember(Name = "appInstId")]
        public Guid AppInstanceId;

        public AuthDetails()
        {
        }

        public AuthDetails(string apiKey, Guid userId, Guid appInstanceId)
        {
            APIKey = apiKey;
            UserId = userId;
            AppInstanceId = appInstanceId;
        }
    }
}
