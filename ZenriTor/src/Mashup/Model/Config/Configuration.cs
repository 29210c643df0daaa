/*
 * Holds the JSON-mapped app configuration: a header image, RGB triples for four theme colours, and
 * ad settings. The ad_type and ad_tag setters also derive HasAd, AdTag1, AdTag2 and IsAdTestMode,
 * so these flags are filled in whenever the members are assigned during deserialization. The flags
 * have private setters, so only those two setters can change them.
 */
using System;
using System.Runtime.Serialization;

namespace ZenriTor.Mashup.Model.Config
{
    [DataContract]
    public class Configuration : ModelBase
    {
        private string _adType = string.Empty;
        private string _adTag = string.Empty;
        private bool _hasAd;
        private bool _isAdTestMode = false;

        [DataMember(Name = "header_image")]
        public string HeaderImage { get; set; }

        [DataMember(Name = "header_bg_green")]
        public int HeaderBgGreen { get; set; }

        [DataMember(Name = "header_bg_red")]
        public int HeaderBgRed { get; set; }

        [DataMember(Name = "header_bg_blue")]
        public int HeaderBgBlue { get; set; }

        [DataMember(Name = "header_title_bg_green")]
        public int HeaderTitleBgGreen { get; set; }

        [DataMember(Name = "header_title_bg_red")]
        public int HeaderTitleBgRed { get; set; }

        [DataMember(Name = "header_title_bg_blue")]
        public int HeaderTitleBgBlue { get; set; }

        [DataMember(Name = "row_title_green")]
        public int RowTitleGreen { get; set; }

        [DataMember(Name = "row_title_red")]
        public int RowTitleRed { get; set; }

        [DataMember(Name = "row_title_blue")]
        public int RowTitleBlue { get; set; }

        [DataMember(Name = "row_desc_green")]
        public int RowDescGreen { get; set; }

        [DataMember(Name = "row_desc_red")]
        public int RowDescRed { get; set; }

        [DataMember(Name = "row_desc_blue")]
        public int RowDescBlue { get; set; }

        [DataMember(Name = "ad_type")]
        public string AdType
        {
            get
            {
                return _adType;
            }
            set
            {
                _adType = value;
                // The match is exact and case-sensitive: "microsoft" turns ads on, while
                // "Microsoft", null or any other value turns them off. The IsNullOrEmpty test
                // keeps Equals from being called on null.
                if (!String.IsNullOrEmpty(_adType) && _adType.Equals("microsoft"))
                {
                    HasAd = true;
                }
                else
                {
                    HasAd = false;
                }
            }
        }

        [DataMember(Name = "ad_tag")]
        public string AdTag
        {
            get
            {
                return _adTag;
            }
            set
            {
                _adTag = value;
                if (!String.IsNullOrEmpty(_adTag))
                {
                    // The tag must contain exactly one colon. For example, "test_client:123" gives
                    // AdTag1 "test_client" and AdTag2 "123" and sets IsAdTestMode. "a:b:c" splits
                    // into three parts and leaves both tags unchanged. A tag with no colon also
                    // leaves them unchanged.
                    var tagParts = _adTag.Split(new []{ ':' });
                    if (tagParts.Length == 2)
                    {
                        AdTag1 = tagParts[0];
                        AdTag2 = tagParts[1];
                        if (!String.IsNullOrEmpty(AdTag1) && AdTag1.Equals("test_client"))
                        {
                            // This setter only ever sets test mode to true. Assigning a different
                            // tag later does not reset it.
                            IsAdTestMode = true;
                        }
                    }
                }
            }
        }

        public string AdTag1 { get; private set; }
        public string AdTag2 { get; private set; }

        public bool HasAd
        {
            get
            {
                return _hasAd;
            }
            private set
            {
                _hasAd = value;
            }
        }

        public bool IsAdTestMode
        {
            get
            {
                return _isAdTestMode;
            }
            private set
            {
                _isAdTestMode = value;
            }
        }
    }
}
