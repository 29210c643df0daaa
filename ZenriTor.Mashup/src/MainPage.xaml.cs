/*
 * Drives the main page, which shows either one pivot item per favourite module or, when there are
 * more than MAX_PIVOT_ITEMS_COUNT modules, only the final placeholder pivot item. In pivot mode
 * the constructor trims the placeholder items and fills each remaining one with a list box whose
 * look depends on the module type. List data is bound only while a pivot item is loaded and
 * released when it unloads. Selecting in any list sets CurrentItem or CurrentModule on the shared
 * view model and navigates to the item or feed page. The pivot index is saved on leaving and
 * restored when the pivot loads, and context menus registered by Grid_Loaded are detached on
 * unload or refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ZenriTor.Phone;
using System.Linq;
using System.Collections.Generic;
using ZenriTor.Mashup.Model;
using Microsoft.Phone.Tasks;
using ZenriTor.Mashup.Controls;
using LazyListBox;
using ZenriTor.Mashup.ViewModel;
using System.ComponentModel;
using Application = ZenriTor.Phone.Application;

namespace ZenriTor.Mashup
{
    public partial class MainPage : ZenriTor.Mashup.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// The XAML pivot holds this many module slots plus one more item at index
        /// MAX_PIVOT_ITEMS_COUNT, which the constructor either removes or keeps alone.
        /// </summary>
        private const int MAX_PIVOT_ITEMS_COUNT = 4;

        /// <summary>
        /// List boxes created for rss and album pivot items, kept so OnNavigatedTo can clear their
        /// selection; slots of other module types are not added.
        /// </summary>
        private List<ListBox> _lbItems = new List<ListBox>();

        // Constructor
        public MainPage()
        {
			InitializeComponent();

            // At least one, maximum 4
            if (Application.ViewModel.Modules.Count <= MAX_PIVOT_ITEMS_COUNT)
            {
                // Remove dummy Pivot Item
                pvtMain.Items.RemoveAt(MAX_PIVOT_ITEMS_COUNT);

                // If needed, dump unneccessary PivotItems:
                for (int i = Application.ViewModel.FavoriteModules.Count; i <= MAX_PIVOT_ITEMS_COUNT - 1; i++)
                {
                    // Each pass removes at the same index, so later items shift down; with 2
                    // favourites the loop runs for i = 2 and 3, removes two items at index 2 and
                    // leaves slots 0 and 1.
                    pvtMain.Items.RemoveAt(Application.ViewModel.FavoriteModules.Count);
                }

                // Wire up Favorites Pivot Items
                for (int i = 0; i <= Application.ViewModel.FavoriteModules.Count - 1; i++)
                {
                    // Slot i matches FavoriteModules[i] because surplus slots were removed from
                    // the end; a type other than rss or album leaves the slot's XAML content as it
                    // is.
                    if (Application.ViewModel.FavoriteModules[i].Type == "rss")
                    {
                        // Only the list box is built here; its ItemsSource is set later in
                        // pvtMain_LoadedPivotItem.
                        LazyListBox.LazyListBox lbItems = new LazyListBox.LazyListBox();

                        lbItems.Margin = new Thickness(0, 0, 0, 0);
                        // rss lists take style and templates from this page's resources, while
                        // album lists below read the second merged dictionary of the application
                        // resources.
                        lbItems.Style = (Style)this.Resources["resFeedListBoxStyle"];
                        lbItems.ItemsPanel = (ItemsPanelTemplate)this.Resources["resRSSViewPanelTemplate"];
                        lbItems.ItemContainerStyle = (Style)this.Resources["resListViewEntryContainerTemplate"];
                        lbItems.ItemTemplate = (DataTemplate)this.Resources["resListViewPhotoTextEntryTemplate"];

                        lbItems.SelectionChanged += new SelectionChangedEventHandler(lbItems_SelectionChanged);

                        ((PivotItem)pvtMain.Items[i]).Content = lbItems;

                        // LazyListBox is stored in a List<ListBox>, so it derives from ListBox,
                        // which the casts in the pivot handlers also rely on.
                        this._lbItems.Add(lbItems);
                    }
                    else if (Application.ViewModel.FavoriteModules[i].Type == "album")
                    {
                        ListBox lbItems = new ListBox();

                        lbItems.Margin = new Thickness(12, 0, 0, 0);
                        lbItems.ItemsPanel = (ItemsPanelTemplate)App.Current.Resources.MergedDictionaries[1]["resGalleryViewPanelTemplate"];
                        lbItems.ItemContainerStyle = (Style)App.Current.Resources.MergedDictionaries[1]["resListViewEntryContainerTemplate"];
                        lbItems.ItemTemplate = (DataTemplate)App.Current.Resources.MergedDictionaries[1]["resGalleryViewEntryTemplate"];

                        lbItems.SelectionChanged += new SelectionChangedEventHandler(lbItems_SelectionChanged);

                        ((PivotItem)pvtMain.Items[i]).Content = lbItems;

                        this._lbItems.Add(lbItems);
                    }
                }

                // Events
                pvtMain.LoadedPivotItem += new EventHandler<PivotItemEventArgs>(pvtMain_LoadedPivotItem);
                // Loading binds data and unloading releases it, so only the visible pivot item
                // holds its entries.
                pvtMain.UnloadingPivotItem += new EventHandler<PivotItemEventArgs>(pvtMain_UnloadingPivotItem);
            }
            else
            {
                // Dump Dummy PivotItems: 
                pvtMain.Items.RemoveAt(0);
                // Four removals at index 0 drop every module slot and leave only the item that
                // followed them.
                pvtMain.Items.RemoveAt(0);
                pvtMain.Items.RemoveAt(0);
                pvtMain.Items.RemoveAt(0);

                // Hide 'Loading' FlyOut
                Loading.Visibility = Visibility.Collapsed;
            }

            // Set after the pivot items are built, so bindings in the remaining items resolve
            // against the shared view model.
            this.DataContext = Application.ViewModel;
        }

        /// <summary>
        /// When page is orientated, hide or show portrait header
        /// </summary>
        /// <param name="e"></param>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            if (e.Orientation == PageOrientation.LandscapeLeft ||
                e.Orientation == PageOrientation.LandscapeRight)
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the ModuleViewModel to open, stored before navigating so
            // the saved state includes it.
            Application.ViewModel.CurrentModule = (ModuleViewModel)((Button)sender).Tag;
            NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/FeedPage.xaml", UriKind.Relative));
            Application.ViewModel.WriteToIsoStore();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Saved so pvtMain_Loaded can reopen the same pivot item when the page is shown again.
            Application.ViewModel.CurrentModuleNumber = pvtMain.SelectedIndex;
            Application.ViewModel.WriteToIsoStore();
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //fix for 4x26046, listbox page transitions raise selectedindex
            foreach (var i in _lbItems)
            {
                // Clearing selection lets the same entry be tapped again after returning; the
                // selection handlers ignore index -1.
                i.SelectedIndex = -1;
            }

            //fix for 4x26046, listbox page transitions raise selectedindex
            lbModules.SelectedIndex = -1;

            {
                // OnOrientationChanged only updates the header while this page is active, so the
                // frame's current orientation is read on return.
                var frame = System.Windows.Application.Current.RootVisual as PhoneApplicationFrame;
                // If the user rotated to landscape when viewing another page
                if (frame.Orientation == PageOrientation.LandscapeLeft ||
                    frame.Orientation == PageOrientation.LandscapeRight)
                {
                    PortraitHeader.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    PortraitHeader.Visibility = System.Windows.Visibility.Visible;
                }
                TitlePanel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Elements with attached context menus, registered by Grid_Loaded; cleared on pivot unload
        /// and on refresh so menus are detached from entries being dropped.
        /// </summary>
        private List<DependencyObject> _contextMenuOwners = new List<DependencyObject>();

        /// <summary>
        ///  Remove on Unload
        /// </summary>
        void pvtMain_UnloadingPivotItem(object sender, PivotItemEventArgs e)
        {
            foreach (DependencyObject item in this._contextMenuOwners)
            {
                // Passing null detaches the context menu from the element.
                ContextMenuService.SetContextMenu(item, null);
            }

            this._contextMenuOwners.Clear();

            ((ListBox)((PivotItem)e.Item).Content).ItemsSource = null;
        }

        void pvtMain_LoadingPivotItem(object sender, PivotItemEventArgs e)
        {
        }

        /// <summary>
        /// Uses the loaded item's DataContext, its ModuleViewModel, as CurrentModule, binds
        /// RssItems or AlbumItems to the item's list box by module type, then asks the module to
        /// update its feed.
        /// </summary>
        void pvtMain_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            // Handle Current Module
            Application.ViewModel.CurrentModule = (ModuleViewModel)((FrameworkElement)e.Item).DataContext;

            // Bind ListBox or Slideview
            if (Application.ViewModel.CurrentModule.Type == "rss")
            {
                ((ListBox)((PivotItem)e.Item).Content).ItemsSource = Application.ViewModel.CurrentModule.RssItems;
            }
            else if (Application.ViewModel.CurrentModule.Type == "album")
            {
                ((ListBox)((PivotItem)e.Item).Content).ItemsSource = Application.ViewModel.CurrentModule.AlbumItems;
            }

            // Feed Update
            ((ModuleViewModel)((FrameworkElement)e.Item).DataContext).UpdateModuleViewModel(true);
        }

        /// <summary>
        /// Navigate to SettingsPage
        /// </summary>
        private void mnuSettings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/SettingsPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Navigate to ItemPage
        /// </summary>
        private void ContextMenuRead_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the ItemViewModel of the entry it belongs to.
            Application.ViewModel.CurrentItem = (ItemViewModel)(sender as Microsoft.Phone.Controls.MenuItem).Tag;
            NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/ItemPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Show site in WebBrowserTask
        /// </summary>
        private void ContextMenuView_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask task = new WebBrowserTask();
            // The item's Enclosure is the address opened in the browser.
            task.URL = ((ItemViewModel)(sender as Microsoft.Phone.Controls.MenuItem).Tag).Enclosure;
            task.Show();
        }

        /// <summary>
        /// Share the item's title and link through ShareLinkTask
        /// </summary>
        private void ContextMenuShare_Click(object sender, RoutedEventArgs e)
        {
            ItemViewModel item = (ItemViewModel)(sender as Microsoft.Phone.Controls.MenuItem).Tag;
            ShareLinkTask task = new ShareLinkTask();
            task.Title = item.Title;
            // LinkOrGuid must be an absolute URI, otherwise the Uri constructor throws.
            task.LinkUri = new Uri(item.LinkOrGuid, UriKind.Absolute);
            task.Message = item.Title;
            task.Show();
        }

        private void lbItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 in OnNavigatedTo also raises this event; the check
            // keeps that reset from navigating.
            if (((ListBox)sender).SelectedIndex > -1)
            {
                Application.ViewModel.CurrentItem = (ItemViewModel)((ListBox)sender).SelectedItem;
                // CurrentItem is written to isolated storage before navigating.
                Application.ViewModel.WriteToIsoStore();
                NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/ItemPage.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// Opens the feed page for the chosen module, the same path Button_Click takes.
        /// </summary>
        private void lbModules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //fix for 4x26046, listbox page transitions raise selectedindex
            if (lbModules.SelectedIndex > -1)
            {
                Application.ViewModel.CurrentModule = (ModuleViewModel)((ListBox)sender).SelectedItem;
                NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/FeedPage.xaml", UriKind.Relative));
                Application.ViewModel.WriteToIsoStore();
            }
        }

        private void mnuRefresh_Click(object sender, EventArgs e)
        {
            // Detaches context menus just as unloading a pivot item does.
            foreach (DependencyObject item in this._contextMenuOwners)
            {
                ContextMenuService.SetContextMenu(item, null);
            }

            this._contextMenuOwners.Clear();

            // Refresh acts only in pivot mode and only when the selected index is a slot within
            // range; otherwise nothing is updated.
            if (Application.ViewModel.Modules.Count <= MAX_PIVOT_ITEMS_COUNT)
            {
                if (pvtMain.SelectedIndex <= MAX_PIVOT_ITEMS_COUNT - 1)
                {
                    if(pvtMain.SelectedIndex <= Application.ViewModel.Modules.Count - 1)
                    {
                        // Unlike the load handler, which calls UpdateModuleViewModel(true),
                        // refresh passes a second true.
                        Application.ViewModel.FavoriteModules[pvtMain.SelectedIndex].UpdateModuleViewModel(true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Save Screenshot to Gallery
        /// </summary>
        private void btnScreenshot_Click(object sender, RoutedEventArgs e)
        {
            // Hide Screenshot Button
            ((Button)sender).Visibility = Visibility.Collapsed;

            // The button is hidden first so it is absent from the captured image; the image name
            // joins the application's display name with the current date and time.
            GarbeDexSupport.SaveToGallery(this, Application.ViewModel.Application.DisplayName + " Screenshot " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());

            // Re Show Screenshot Button
            ((Button)sender).Visibility = Visibility.Visible;
        }

        private void pvtMain_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the setter rejects the saved index with ArgumentException, the exception is
                // swallowed and the pivot keeps its current item.
                pvtMain.SelectedIndex = Application.ViewModel.CurrentModuleNumber;
            }
            catch (ArgumentException) { }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Each loaded Grid is recorded so its context menu can be detached later.
            this._contextMenuOwners.Add((DependencyObject)sender);
        }
    }
}
