using System.Runtime.Serialization;

namespace ZenriTor.Mashup.Model.Config
{
    /// <summary>
    /// The build this app was made from: its key and, under "fields", the application id.
    /// </summary>
    [DataContract]
    public class Build : ModelBase
    {
        [DataMember(Name = "pk")]
        public string Pk { get; set; }

        [DataMember(Name = "fields")]
        public BuildFields Fields { get; set; }
    }

    [DataContract]
    public class BuildFields : ModelBase
    {
        [DataMember(Name = "application")]
        public string Application { get; set; }
    }
}
