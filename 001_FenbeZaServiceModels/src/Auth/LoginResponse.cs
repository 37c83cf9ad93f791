/*
 * Pairs a user Guid with a list of CompanyDetails, serialized under short names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FenbeZa.ServiceModels.Auth
{
    [DataContract(Name = "loginResp")]
    public class LoginResponse
    {
        [DataMember(Name = "usrId")]
        public Guid UserId;

        [DataMember(Name = "comps")]
        public List<Company.CompanyDetails> Companies;

        public LoginResponse()
        {
        }

        /// <summary>
        /// Stores the given list reference as is; a null argument leaves Companies null.
        /// </summary>
        public LoginResponse(Guid userId, List<Company.CompanyDetails> companies)
        {
            UserId = userId;
            Companies = companies;
        }
    }
}
