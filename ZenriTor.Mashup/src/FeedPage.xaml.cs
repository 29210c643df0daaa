/*
 * Page listing the items of the view model's current module. The constructor builds the list
 * control for the module type: a LazyListBox with page resources for rss, or a plain ListBox with
 * app-wide gallery resources for album. Navigating to the page binds the module's item collection
 * and shows or hides the portrait header; navigating away detaches context menus and the items
 * source. Item taps, buttons and the Read menu entry set CurrentItem before navigating to
 * ItemPage, which reads it from the shared view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using LazyListBox;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using ZenriTor.Mashup.Controls;
using ZenriTor.Mashup.Model.Config;
using ZenriTor.Mashup.ViewModel;
using FlurryWP7SDK.Models;
using System.Windows.Resources;

namespace ZenriTor.Mashup {
	public partial class FeedPage : Controls.PhoneApplicationPage {
		/// <summary>
		/// Grids recorded by Grid_Loaded whose context menus must be detached when the page is left
		/// or refreshed.
		/// </summary>
		List<DependencyObject> _contextMenuOwners = new List<DependencyObject>();
		ListBox _lbItems;

		public FeedPage() {
			InitializeComponent();

			//Select correct page layout depending on module type
			if (Phone.Application.ViewModel.CurrentModule.Type == "rss") {
				// The rss list uses the page's own resources, while the album list uses merged
				// dictionary 1 and gets a 12-pixel left margin.
				_lbItems = new LazyListBox.LazyListBox();
				_lbItems.Margin = new Thickness(0, 0, 0, 0);
				_lbItems.ItemsPanel = (ItemsPanelTemplate)this.Resources["resRSSViewPanelTemplate"];
				_lbItems.ItemTemplate = (DataTemplate)this.Resources["resListViewPhotoTextEntryTemplate"];
				_lbItems.ItemContainerStyle = (Style)this.Resources["resListViewEntryContainerTemplate"];
				_lbItems.Style = (Style)this.Resources["resFeedListBoxStyle"];
			} else if (Phone.Application.ViewModel.CurrentModule.Type == "album") {
				_lbItems = new ListBox();
				_lbItems.Margin = new Thickness(12, 0, 0, 0);
				_lbItems.ItemsPanel = (ItemsPanelTemplate)Application.Current.Resources.MergedDictionaries[1]["resGalleryViewPanelTemplate"];
				_lbItems.ItemTemplate = (DataTemplate)Application.Current.Resources.MergedDictionaries[1]["resGalleryViewEntryTemplate"];
				_lbItems.ItemContainerStyle = (Style)Application.Current.Resources.MergedDictionaries[1]["resListViewEntryContainerTemplate"];
			}


			_lbItems.SelectionChanged += lbItems_SelectionChanged;


			// The list is added in code rather than declared in XAML, because its type depends on
			// the current module.
			ContentPanel.Children.Add(_lbItems);

			DataContext = Phone.Application.ViewModel;
		}

		protected override void OnOrientationChanged(OrientationChangedEventArgs e) {
			base.OnOrientationChanged(e);

			if (e.Orientation == Microsoft.Phone.Controls.PageOrientation.LandscapeLeft || e.Orientation == Microsoft.Phone.Controls.PageOrientation.LandscapeRight) {
				PortraitHeader.Visibility = System.Windows.Visibility.Collapsed;
			} else {
				PortraitHeader.Visibility = System.Windows.Visibility.Visible;
			}

		}

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) {
			PreventContextMenuMemoryLeaks();
			if (_lbItems != null) {
				// Clearing the source releases the page's hold on the module's collections while
				// it sits in the back stack; OnNavigatedTo binds it again.
				_lbItems.ItemsSource = null;
			}
			base.OnNavigatedFrom(e);
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
			base.OnNavigatedTo(e);

			if (Phone.Application.ViewModel.CurrentModule.Type == "rss") {
				_lbItems.ItemsSource = Phone.Application.ViewModel.CurrentModule.RssItems;
			} else if (Phone.Application.ViewModel.CurrentModule.Type == "album") {
				_lbItems.ItemsSource = Phone.Application.ViewModel.CurrentModule.AlbumItems;
			}
			Phone.Application.ViewModel.CurrentModule.UpdateModuleViewModel(true);

			// Applies the same rule as OnOrientationChanged, using the frame's current
			// orientation, so the header matches the orientation in effect on arrival.
			if ((Application.Current.RootVisual as PhoneApplicationFrame).Orientation == PageOrientation.LandscapeLeft || (Application.Current.RootVisual as PhoneApplicationFrame).Orientation == PageOrientation.LandscapeRight) {
				PortraitHeader.Visibility = System.Windows.Visibility.Collapsed;
			} else {
				PortraitHeader.Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// For each owner, detaches the menu and unhooks all three click handlers from each item.
		/// Removing a handler that was never attached does nothing. Clearing DataContext and Tag
		/// stops menus from keeping item view models alive. The owner list is then emptied, so a
		/// Grid loaded again is recorded afresh.
		/// </summary>
		void PreventContextMenuMemoryLeaks() {
			ContextMenu contextMenu;
			foreach (DependencyObject owner in _contextMenuOwners) {
				contextMenu = ContextMenuService.GetContextMenu(owner);
				ContextMenuService.SetContextMenu(owner, null);
				if (contextMenu != null) {
					foreach (MenuItem menuItem in contextMenu.Items) {
						menuItem.Click -= new RoutedEventHandler(ContextMenuRead_Click);
						menuItem.Click -= new RoutedEventHandler(ContextMenuView_Click);
						menuItem.Click -= new RoutedEventHandler(ContextMenuShare_Click);
						menuItem.DataContext = null;
						menuItem.Tag = null;
					}
					contextMenu.DataContext = null;
				}
				contextMenu = null;
			}
			_contextMenuOwners.Clear();
		}

		private void lbItems_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// SelectedIndex is -1 when the selection is cleared, including when ItemsSource is
			// reset, so only a real pick navigates.
			if (_lbItems.SelectedIndex > -1) {
				Phone.Application.ViewModel.CurrentItem = (ItemViewModel)_lbItems.SelectedItem;
				this.NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/ItemPage.xaml", UriKind.Relative));
			}
		}

		private void ContextMenuRead_Click(object sender, RoutedEventArgs e) {
			// Relies on the menu item's Tag holding the item's ItemViewModel; the same holds for
			// the View and Share handlers.
			Phone.Application.ViewModel.CurrentItem = (ItemViewModel)(sender as MenuItem).Tag;
			this.NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/ItemPage.xaml", UriKind.Relative));
		}

		private void ContextMenuView_Click(object sender, RoutedEventArgs e) {
			WebBrowserTask wbs = new WebBrowserTask();
			wbs.URL = ((ItemViewModel)(sender as MenuItem).Tag).Enclosure;
			wbs.Show();
		}

		private void ContextMenuShare_Click(object sender, RoutedEventArgs e) {
			// Shares the item's title and link through the platform's share task.
			ItemViewModel item = (ItemViewModel)(sender as MenuItem).Tag;
			ShareLinkTask slt = new ShareLinkTask();
			slt.Title = item.Title;
			// The Uri constructor throws UriFormatException unless LinkOrGuid is an absolute URI.
			slt.LinkUri = new Uri(item.LinkOrGuid, UriKind.Absolute);
			slt.Message = item.Title;
			slt.Show();
		}

		private void mnuSettings_Click(object sender, EventArgs e) {
			this.NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/SettingsPage.xaml", UriKind.Relative));
		}

		private void btnRSSEntryItem_Click(object sender, RoutedEventArgs e) {
			Phone.Application.ViewModel.CurrentItem = (ItemViewModel)(sender as Button).Tag;
			this.NavigationService.Navigate(new Uri("/ZenriTor.Mashup;component/ItemPage.xaml", UriKind.Relative));
			// The view model is written to isolated storage after the navigation is requested.
			Phone.Application.ViewModel.WriteToIsoStore();
		}

		private void btnRefresh_Click(object sender, EventArgs e) {
			// Menus are detached first so the old rows' menus and handlers do not outlive the
			// refresh.
			PreventContextMenuMemoryLeaks();
			Phone.Application.ViewModel.CurrentModule.UpdateModuleViewModel(true, true);
		}

		private void btnScreenshot_Click(object sender, RoutedEventArgs e) {
			// The button is hidden while SaveToGallery runs on this page and shown again
			// afterwards. The title combines the display name with the local short date and long
			// time.
			btnScreenshot.Visibility = System.Windows.Visibility.Collapsed;
			string imageTitle = Phone.Application.ViewModel.Application.DisplayName + " Screenshot " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
			GarbeDexSupport.SaveToGallery(this, imageTitle);
			btnScreenshot.Visibility = System.Windows.Visibility.Visible;
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e) {
			// Loaded can fire more than once for the same Grid. A repeated entry is harmless,
			// because its menu is already null on the second pass.
			_contextMenuOwners.Add((DependencyObject)sender);
		}
	}
}
