/*
 * Switches a content control between the gallery template from the application's second merged
 * dictionary and the template it was otherwise given, according to whether the new item shows a
 * thumbnail.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenriTor.Mashup
{
    public class RssDataTemplateSelector : ContentControl
    {
        private DataTemplate _rssTemplate;

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            DataTemplate galleryTemplate = Application.Current.Resources.MergedDictionaries[1]["resGalleryViewEntryTemplate"] as DataTemplate;
            // The template this control was given is kept, so an item without a thumbnail gets it back.
            if (this.ContentTemplate != galleryTemplate)
            {
                _rssTemplate = this.ContentTemplate;
            }
            // Only an ItemViewModel with IsThumbnailImageVisible set gets the gallery template;
            // other content, null included, gets the kept template.
            if ((newContent is ViewModel.ItemViewModel) && ((ViewModel.ItemViewModel)newContent).IsThumbnailImageVisible)
            {
                this.ContentTemplate = galleryTemplate;
            }
            else
            {
                this.ContentTemplate = _rssTemplate;
            }
        }
    }
}
