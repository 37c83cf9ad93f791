/*
 * Describes a company by numeric id, name, description, email, URL and a list of MediaItem
 * entries, all public fields serialized under the short names its attributes give.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using FenbeZa.ServiceModels.Media;

namespace FenbeZa.ServiceModels.Company
{
    [DataContract(Name = "compDtls")]
    public class CompanyDetails
    {
        [DataMember(Name = "id")]
        public int Id;

        [DataMember(Name = "name")]
        public string Name;

        [DataMember(Name = "descr")]
        public string Description;

        [DataMember(Name = "eml")]
        public string Email;

        [DataMember(Name = "url")]
        public string URL;

        /// <summary>
        /// Nested MediaItem contracts are serialized as part of each company; the list is null
        /// unless assigned.
        /// </summary>
        [DataMember(Name = "media")]
        public List<MediaItem> MediaItems;

        public CompanyDetails()
        {
        }

        public CompanyDetails(int id, string name, string description, string email, string url, List<MediaItem> mediaItems)
        {
            Id = id;
            Name = name;
            Description = description;
            Email = email;
            URL = url;
            MediaItems = mediaItems;
        }
    }
}
