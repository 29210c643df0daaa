using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZenriTor.Mashup.Model.Config
{
    /// <summary>
    /// The whole app configuration, read from app_config.json; each DataMember name is the key it
    /// is read from.
    /// </summary>
    [DataContract]
    public class Config : ModelBase
    {
        [DataMember(Name = "application")]
        public Application Application { get; set; }

        [DataMember(Name = "application_info")]
        public ApplicationInfo ApplicationInfo { get; set; }

        [DataMember(Name = "configuration")]
        public Configuration Configuration { get; set; }

        [DataMember(Name = "modules")]
        public List<Module> Modules { get; set; }

        [DataMember(Name = "garbedex_host")]
        public string GarbeDexHost { get; set; }

        [DataMember(Name = "build")]
        public Build Build { get; set; }

        [DataMember(Name = "emulate_marketplace")]
        public bool EmulateMarketplace { get; set; }
    }
}
