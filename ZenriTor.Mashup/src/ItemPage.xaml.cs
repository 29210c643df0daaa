/*
 * Shows one feed item in an embedded web browser, either as HTML built from the item's title,
 * author, date and body, or by going straight to the item's link when the body is short text.
 * Every page the browser reaches is appended to the current item's BrowsingHistory, and the back
 * key, a reload of the browser control and the open-in-browser menu all read that list, treating a
 * null entry as the item's own HTML. The HTML built on load is kept in a field so the back key can
 * return to it. Orientation changes rebuild the HTML for a 656- or 480-pixel viewport and hide the
 * portrait header in landscape.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Xna.Framework.Media;

using ZenriTor.Mashup.Controls;

using System.Collections.Generic;
using System.Windows.Controls;

namespace ZenriTor.Mashup
{
    public partial class ItemPage : ZenriTor.Mashup.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Longest display text, in characters, for which NavigateToItemRoot may skip the HTML and
        /// open the item's link instead; 39 qualifies, 40 does not.
        /// </summary>
        const int ItemContentLengthThresholdForDirectNavigation = 39;

        private Stack<Uri> browsingHistory = new Stack<Uri>();
        /// <summary>
        /// HTML from RenderItemToHtml, set in wbContent_Loaded and reused by OnBackKeyPress when
        /// going back to the item itself; null until the browser has loaded.
        /// </summary>
        private string content = null;

        public ItemPage()
        {
            InitializeComponent();

            // Bindings on the page read from the shared application view model.
            this.DataContext = ZenriTor.Phone.Application.ViewModel;
        }

        /// <summary>
        /// Unlike GarbeDexSupport.SaveToGallery, the bitmap is sized from element but filled by
        /// rendering LayoutRoot into it; encoding and saving then follow the same steps.
        /// </summary>
        public void SaveWebViewToGallery(FrameworkElement element, string title)
        {
            try
            {
                WriteableBitmap bmp = new WriteableBitmap((int)element.ActualWidth, (int)element.ActualHeight);
                bmp.Render(LayoutRoot, null);
                // WriteableBitmap.Render only reaches the bitmap's pixels once Invalidate is
                // called, so it must come before SaveJpeg.
                bmp.Invalidate();
                MemoryStream stream = new MemoryStream();
                bmp.SaveJpeg(stream, (int)element.ActualWidth, (int)element.ActualHeight, 0, 100);
                // Rewound so SavePicture reads the JPEG from its first byte.
                stream.Seek(0, SeekOrigin.Begin);

                MediaLibrary mlib = new MediaLibrary();
                string n = string.Format(title + ".jpg");
                mlib.SavePicture(n, stream);
                MessageBox.Show("Screenshot saved to gallery.", ZenriTor.Phone.Application.ViewModel.Application.DisplayName, MessageBoxButton.OK);
            }
            catch
            {
                // Any failure in capture, encoding or saving lands here.
                MessageBox.Show("There was an error. Please disconnect your phone from the computer before saving.", ZenriTor.Phone.Application.ViewModel.Application.DisplayName, MessageBoxButton.OK);
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Script is switched on every time the page becomes active.
            this.wbContent.IsScriptEnabled = true;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            // The body is used as it stands; unlike RenderItemToHtml, no album template is applied
            // here.
            string html = ZenriTor.Phone.Application.ViewModel.CurrentItem.ContentForDisplay;

            string color = ZenriTor.Phone.Application.ViewModel.RowTitleColor.ToString();
            // Color.ToString gives #AARRGGBB; dropping the two alpha digits leaves a CSS colour,
            // so #FF1BA1E2 becomes #1BA1E2.
            color = color.Remove(1, 2);
            string meta;
            string style;
            string header;

            // Landscape gets a 656-pixel viewport and no portrait header, portrait gets 480 and
            // shows it; the style and header markup are the same in both branches.
            if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Collapsed;
                meta = "<meta name=\"viewport\" content=\"width=656, user-scalable=yes\"/>";
                style = "<style type=\"text/css\">img {border: 0px}body {font-size: 17pt; font-family: \"Segoe WP\";} h1 {margin-bottom: 0px; padding-bottom: 0px; font-size: 22pt; font-weight: bold; color: " + color + ";} p.author {margin: 0px; padding: 0px; font-style: italic; color: " + color + ";} p.date {margin: 0px; padding: 0px; color: #AAAAAA}</style>";
                // Only the title goes through ConvertExtendedASCII; author and date are inserted
                // as they are.
                header = "<h1>" + ViewModel.ItemViewModel.ConvertExtendedASCII(ZenriTor.Phone.Application.ViewModel.CurrentItem.Title) + "</h1>";
                if (!string.IsNullOrEmpty(ZenriTor.Phone.Application.ViewModel.CurrentItem.Author))
                {
                    header = header + "<p class=\"author\">" + ZenriTor.Phone.Application.ViewModel.CurrentItem.Author + "</p>";
                }
                // DateTime.MinValue stands for no date, so the date line is left out.
                if (ZenriTor.Phone.Application.ViewModel.CurrentItem.DateUpdated != DateTime.MinValue)
                {
                    header = header + "<p class=\"date\">" + ZenriTor.Phone.Application.ViewModel.CurrentItem.DateUpdated + "</p>";
                }
            }
            else
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Visible;
                meta = "<meta name=\"viewport\" content=\"width=480, user-scalable=yes\"/>";
                style = "<style type=\"text/css\">img {border: 0px}body {font-size: 17pt; font-family: \"Segoe WP\";} h1 {margin-bottom: 0px; padding-bottom: 0px; font-size: 22pt; font-weight: bold; color: " + color + ";} p.author {margin: 0px; padding: 0px; font-style: italic; color: " + color + ";} p.date {margin: 0px; padding: 0px; color: #AAAAAA}</style>";
                header = "<h1>" + ViewModel.ItemViewModel.ConvertExtendedASCII(ZenriTor.Phone.Application.ViewModel.CurrentItem.Title) + "</h1>";
                if (!string.IsNullOrEmpty(ZenriTor.Phone.Application.ViewModel.CurrentItem.Author))
                {
                    header = header + "<p class=\"author\">" + ZenriTor.Phone.Application.ViewModel.CurrentItem.Author + "</p>";
                }
                if (ZenriTor.Phone.Application.ViewModel.CurrentItem.DateUpdated != DateTime.MinValue)
                {
                    header = header + "<p class=\"date\">" + ZenriTor.Phone.Application.ViewModel.CurrentItem.DateUpdated + "</p>";
                }
            }

            // The finished page is viewport meta, then the style block, then the header, then the
            // item body.
            html = meta + style + header + html;

            // Only the item itself is rendered again for the new width; a page reached from it
            // stays. The item's entry is taken off the history, since Navigated adds it again.
            List<Uri> history = ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory;
            if (history.Count == 0 || null == history[history.Count - 1])
            {
                // Example: history [null] loses its null and the string is rendered, after which
                // Navigated brings the list back to one entry; with [null, a] page a stays and
                // nothing is reloaded.
                if (history.Count > 0)
                {
                    history.RemoveAt(history.Count - 1);
                }
                this.wbContent.NavigateToString(html);
            }
        }

        #region Event Handlers
        private void wbContent_Loaded(object sender, RoutedEventArgs e)
        {
            // The HTML is rebuilt on every load, before either branch, so a later back press to
            // the item has it even when this load goes to another page.
            this.content = RenderItemToHtml();
            // if the current navigation is a result of a naviation from the browsing history, 
            // just load the content or navigate to the selected item.
            if (ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count > 1)
            {
                // Example: coming back with history [null, a] takes a, leaves [null], and
                // Navigated restores [null, a] once a has loaded.
                Uri uri = ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory[ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count - 1];
                ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.RemoveAt(ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count - 1);
                if (null == uri)
                {
                    this.NavigateToItemRoot(this.content);
                }
                else
                {
                    this.wbContent.Navigate(uri);
                }
            }
            else
            {
                // One entry or none means nothing was reached beyond the item, so the list is
                // reset and the item shown from the start.
                ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Clear();
                this.NavigateToItemRoot(this.content);
            }
        }

        /// <summary>
        /// Builds the same viewport, style and header as OnOrientationChanged but from the page's
        /// current Orientation, and sets the portrait header's visibility as a side effect.
        /// </summary>
        string RenderItemToHtml()
        {
            string color = ZenriTor.Phone.Application.ViewModel.RowTitleColor.ToString();
            color = color.Remove(1, 2);
            string meta;
            string style;
            string header;

            header = "<h1>" + ViewModel.ItemViewModel.ConvertExtendedASCII(ZenriTor.Phone.Application.ViewModel.CurrentItem.Title) + "</h1>";
            if (this.Orientation == PageOrientation.LandscapeLeft || this.Orientation == PageOrientation.LandscapeRight)
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Collapsed;
                meta = "<meta name=\"viewport\" content=\"width=656, user-scalable=yes\"/>";
                style = "<style type=\"text/css\">img {border: 0px}body {font-size: 17pt; font-family: \"Segoe WP\";} h1 {margin-bottom: 0px; padding-bottom: 0px; font-size: 22pt; font-weight: bold; color: " + color + ";} p.author {margin: 0px; padding: 0px; font-style: italic; color: " + color + ";} p.date {margin: 0px; padding: 0px; color: #AAAAAA}</style>";
                if (!string.IsNullOrEmpty(ZenriTor.Phone.Application.ViewModel.CurrentItem.Author))
                {
                    header = header + "<p class=\"author\">" + ZenriTor.Phone.Application.ViewModel.CurrentItem.Author + "</p>";
                }
                if (ZenriTor.Phone.Application.ViewModel.CurrentItem.DateUpdated != DateTime.MinValue)
                {
                    header = header + "<p class=\"date\">" + ZenriTor.Phone.Application.ViewModel.CurrentItem.DateUpdated + "</p>";
                }
            }
            else
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Visible;
                meta = "<meta name=\"viewport\" content=\"width=480, user-scalable=yes\"/>";
                style = "<style type=\"text/css\">img {border: 0px}body {font-size: 17pt; font-family: \"Segoe WP\";} h1 {margin-bottom: 0px; padding-bottom: 0px; font-size: 22pt; font-weight: bold; color: " + color + ";} p.author {margin: 0px; padding: 0px; font-style: italic; color: " + color + ";} p.date {margin: 0px; padding: 0px; color: #AAAAAA}</style>";
                if (!string.IsNullOrEmpty(ZenriTor.Phone.Application.ViewModel.CurrentItem.Author))
                {
                    header = header + "<p class=\"author\">" + ZenriTor.Phone.Application.ViewModel.CurrentItem.Author + "</p>";
                }
                if (ZenriTor.Phone.Application.ViewModel.CurrentItem.DateUpdated != DateTime.MinValue)
                {
                    header = header + "<p class=\"date\">" + ZenriTor.Phone.Application.ViewModel.CurrentItem.DateUpdated + "</p>";
                }
            }
            //check if current module is of type album
            if (ZenriTor.Phone.Application.ViewModel.CurrentModule.Type == "album")
            {
                // Called before ContentForDisplay is read on the return line, so whatever it
                // changes on the item is in the result; {0} is the format slot for the img src.
                ZenriTor.Phone.Application.ViewModel.CurrentItem.CreateAlbumDisplayContent("<div style=\"width: 460px\"><img src=\"{0}\" style=\"vertical-align: middle; display: block; margin-left: auto; margin-right: auto; width:100%\" /></div>");
            }
            return meta + style + header + ZenriTor.Phone.Application.ViewModel.CurrentItem.ContentForDisplay;

        }


        /// <summary>
        /// Left empty so no navigation inside the browser is cancelled.
        /// </summary>
        private void wbContent_Navigating(object sender, NavigatingEventArgs e)
        {
            // do not do anything ... let browser navigate
        }

        private void mnuOpenInIE_Click(object sender, EventArgs e)
        {
            WebBrowserTask wbt = new WebBrowserTask();
            // Once the browser has moved past the item, the page last reached is opened in the
            // external browser; otherwise the item's LinkOrGuid.
            wbt.URL = ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count > 1 ? ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory[ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count - 1].AbsoluteUri : ZenriTor.Phone.Application.ViewModel.CurrentItem.LinkOrGuid;
            wbt.Show();
        }

        private void mnuSettings_Click(object sender, EventArgs e)
        {
            // The settings page lives in this same assembly.
            NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/SettingsPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void btnScreenshot_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).Visibility = System.Windows.Visibility.Collapsed;
            // The button is hidden so it stays out of the capture and shown again only after the
            // save, including its message box, has returned.
            SaveWebViewToGallery(this, ZenriTor.Phone.Application.ViewModel.Application.DisplayName + " Screenshot " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
            (sender as Button).Visibility = System.Windows.Visibility.Visible;
        }

        private void wbContent_Navigated(object sender, NavigationEventArgs e)
        {
            // Each completed navigation is recorded; the rest of the page treats a null Uri here
            // as the item's own HTML.
            ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Add(e.Uri);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // With one entry or none the key is left alone and the phone goes back a page as
            // usual.
            if (ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count > 1)
            {
                // The current page is dropped, then the one before it is taken off too, since
                // going there makes Navigated add it back. Example: [null, a, b] becomes [null],
                // shows a, and ends as [null, a]; [null, a] becomes an empty list and the item's
                // HTML is shown.
                ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.RemoveAt(ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count - 1);
                Uri uri = ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory[ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count - 1];
                ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.RemoveAt(ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count - 1);
                if (ZenriTor.Phone.Application.ViewModel.CurrentItem.BrowsingHistory.Count == 0 || null == uri)
                {
                    this.NavigateToItemRoot(this.content);
                }
                else
                {
                    this.wbContent.Navigate(uri);
                }
                // Cancelling keeps the phone on ItemPage while the browser steps back inside it.
                e.Cancel = true;
            }
        }
        #endregion

        private void NavigateToItemRoot(string content)
        {
            // The link is opened directly only when all three hold: display text of at most 39
            // characters, a text length equal to the full ContentForDisplay length, and a
            // non-empty LinkOrGuid. Example: 20 characters of text in 20 characters of content
            // with a link opens the link; the same text in 60 characters of content renders the
            // HTML.
            if (ZenriTor.Phone.Application.ViewModel.CurrentItem.ContentForDisplayTextLength <= ItemContentLengthThresholdForDirectNavigation &&
               ZenriTor.Phone.Application.ViewModel.CurrentItem.ContentForDisplayTextLength == ZenriTor.Phone.Application.ViewModel.CurrentItem.ContentForDisplay.Length &&
               !string.IsNullOrEmpty(ZenriTor.Phone.Application.ViewModel.CurrentItem.LinkOrGuid))
            {
                this.wbContent.Navigate(new Uri(ZenriTor.Phone.Application.ViewModel.CurrentItem.LinkOrGuid));
            }
            else
            {
                this.wbContent.NavigateToString(content);
            }
        }
    }
}
