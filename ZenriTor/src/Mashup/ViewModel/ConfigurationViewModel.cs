/*
 * Holds a display name, icon URL and splash URL for binding, and each setter raises a change
 * notification through ModelBase. Binary serialization writes and reads only the display name, so
 * after a Read into a fresh instance the icon and splash URLs stay null.
 */
using System.IO;

using ZenriTor.Mashup.Model;


namespace ZenriTor.Mashup.ViewModel
{
    public class ConfigurationViewModel : ModelBase, IBinarySerializable
    {
        #region [ private fields ] 
        /// <summary>
        /// Empty rather than null, so Write has a string to write when DisplayName was never set.
        /// </summary>
        string _displayName = string.Empty;
        string _iconUrl;
        string _splashUrl;
        #endregion

        #region [ IBinarySerializable ] 
        /// <summary>
        /// Writes a single string; Read must consume exactly this one value.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.DisplayName);
        }

        public void Read(BinaryReader reader)
        {
            this.DisplayName = reader.ReadString();
        }
        #endregion

        #region [ public properties ] 
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                // Notifies on every set; there is no equality check against the old value.
                this.RaisePropertyChanged("DisplayName");
            }
        }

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
        #endregion
    }
}
