/*
 * Holds an application's display name, icon URL, splash URL and support details for binding, with
 * each string property setter raising a change notification through ModelBase. Write and Read
 * round-trip only two strings through IBinarySerializable, first the display name and then the
 * support contact, in that order.
 */
using System.IO;

using ZenriTor.Mashup.Model;
using ZenriTor.Mashup.Model.Config;


namespace ZenriTor.Mashup.ViewModel
{
    public class ApplicationViewModel : ModelBase, IBinarySerializable
    {
        #region [ private fields ]
        /// <summary>
        /// Starts empty rather than null, so Write has a string to hand to BinaryWriter on an
        /// instance whose DisplayName was never assigned.
        /// </summary>
        string _displayName = string.Empty;
        string _iconUrl;
        string _splashUrl;


        #endregion

        #region [ IBinarySerializable ] 

        /// <summary>
        /// Field order must match Read. ApplicationInfo must already be set, because its
        /// SupportContact is written here.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.DisplayName);
            writer.Write(this.ApplicationInfo.SupportContact);
        }

        /// <summary>
        /// Reads the two strings in the order Write wrote them. It creates ApplicationInfo when it
        /// is missing, so a fresh instance can be filled from a stream; other ApplicationInfo
        /// fields keep their defaults.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            this.DisplayName = reader.ReadString();
            if (null == this.ApplicationInfo) this.ApplicationInfo = new ApplicationInfo();
            this.ApplicationInfo.SupportContact = reader.ReadString();
        }
        #endregion
        #region [ public properties ] 
        /// <summary>
        /// get/set the Module display name
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                // Raises the notification on every assignment, even when the value is unchanged.
                this.RaisePropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// get/set the icon url
        /// </summary>
        public string IconUrl
        {
            get { return _iconUrl; }
            set
            {
                _iconUrl = value;
                this.RaisePropertyChanged("IconUrl");
            }
        }
        public string SplashUrl
        {
            get { return _splashUrl; }
            set
            {
                _splashUrl = value;
                this.RaisePropertyChanged("SplashUrl");
            }
        }

        /// <summary>
        /// gets/sets the application info
        /// </summary>
        public ApplicationInfo ApplicationInfo { get; set; }

        #endregion
    }
}
