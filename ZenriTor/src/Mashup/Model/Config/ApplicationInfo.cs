using System.Runtime.Serialization;


namespace ZenriTor.Mashup.Model.Config
{
    /// <summary>
    /// Support and contact details for the app. The DataMember names fix the serialized keys.
    /// </summary>
    [DataContract]
    public class ApplicationInfo : ModelBase
    {
        /// <summary>
        /// gets/sets the support contact name
        /// </summary>
        [DataMember(Name="support_contact")]
        public string SupportContact { get; set; }
        /// <summary>
        /// gets/sets the support email
        /// </summary>
        [DataMember(Name="support_email")]
        public string SupportEmail { get; set; }
        /// <summary>
        /// gets/sets the support url
        /// </summary>
        [DataMember(Name="support_url")]
        public string SupportUrl { get; set; }
        /// <summary>
        /// gets/sets the title
        /// </summary>
        [DataMember(Name="title")]
        public string Title { get; set; }

        /// <summary>
        /// gets/sets the website
        /// </summary>
        [DataMember(Name="website")]
        public string Website { get; set; }

    }
}
