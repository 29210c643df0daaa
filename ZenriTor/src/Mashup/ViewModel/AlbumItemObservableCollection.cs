using System.Collections.ObjectModel;

namespace ZenriTor.Mashup.ViewModel
{
    /// <summary>
    /// Bindable list of the items of an album module.
    /// </summary>
    public class AlbumItemObservableCollection : ObservableCollection<ItemViewModel>
    {
    }
}
