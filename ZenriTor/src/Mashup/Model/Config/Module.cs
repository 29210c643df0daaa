using System.Runtime.Serialization;

namespace ZenriTor.Mashup.Model.Config
{
    /// <summary>
    /// One content module of the configuration: its key and, under "fields", what it shows.
    /// </summary>
    [DataContract]
    public class Module : ModelBase
    {
        [DataMember(Name = "pk")]
        public string PrimaryKey { get; set; }

        [DataMember(Name = "fields")]
        public ModuleFields Fields { get; set; }
    }

    [DataContract]
    public class ModuleFields : ModelBase
    {
        /// <summary>
        /// gets/sets the module type, "rss" or "album"
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "icon")]
        public string Icon { get; set; }
    }
}
