using System.ComponentModel;
using System.Runtime.Serialization;

namespace ZenriTor.Mashup.Model
{
    /// <summary>
    /// Base of the config models and view models: announces property changes to bindings. It is a
    /// data contract so that the config classes derived from it can be read from JSON.
    /// </summary>
    [DataContract]
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
