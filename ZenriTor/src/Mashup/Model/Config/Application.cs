using System.Runtime.Serialization;



namespace ZenriTor.Mashup.Model.Config
{
    /// <summary>
    /// Application settings read through the data contract. The DataMember names fix the keys in
    /// the serialized form, so renaming a property leaves its key unchanged.
    /// </summary>
    [DataContract]
    public class Application : ModelBase
    {


        /// <summary>
        /// gets/sets the display name for the application
        /// </summary>
        [DataMember(Name="display_name")]
        public string DisplayName { get; set; }

        [DataMember(Name="icon_url")]
        public string IconUrl { get; set; }

        [DataMember(Name="icon_114_url")]
        public string Icon114Url { get; set; }

        [DataMember(Name = "icon_152_url")]
        public string Icon152Url { get; set; }

        [DataMember(Name="icon_highres_url")]
        public string IconHighResUrl { get; set; }

        /// <summary>
        /// gets sets the splash url
        /// </summary>
        [DataMember(Name="splash_url")]
        public string SplashUrl { get; set; }

        /// <summary>
        /// gets/sets the version number
        /// </summary>
        [DataMember(Name="version_no")]
        public string VersionNumber { get; set; }

    }
}
