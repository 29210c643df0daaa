using System.Windows;
using System.Windows.Controls;

namespace ZenriTor.Mashup
{
    public class RssDataTemplateSelector : ContentControl
    {
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if ((newContent is ViewModel.ItemViewModel) && ((ViewModel.ItemViewModel)newContent).IsThumbnailImageVisible)
            {
                this.ContentTemplate = Application.Current.Resources.MergedDictionaries[1]["resGalleryViewEntryTemplate"] as DataTemplate;
            }
        }
    }
}
