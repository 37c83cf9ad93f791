/*
 * Describes one media entry by id, MediaType, display text, file name and SAS string, serialized
 * under short member names.
 */
using System;
using System.Runtime.Serialization;

namespace FenbeZa.ServiceModels.Media
{
    [DataContract(Name = "mediaItm")]
    public class MediaItem
    {
        [DataMember(Name = "id")]
        public int Id;

        [DataMember(Name = "type")]
        public MediaType Type;

        [DataMember(Name = "disp")]
        public string Display;

        [DataMember(Name = "filename")]
        public string Filename;

        [DataMember(Name = "SAS")]
        public string SAS;

        public MediaItem()
        {
        }

        /// <summary>
        /// Display comes before type in the parameters, and Filename is not set here, so it stays
        /// null.
        /// </summary>
        public MediaItem(int id, string display, MediaType type, string sas)
        {
            Id = id;
            Display = display;
            Type = type;
            SAS = sas;
        }
    }
}
