/*
 * Base page that, whenever a page with an application bar is shown, tints that bar with the
 * configured header background color, unless the color is too close to black or white.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;


namespace ZenriTor.Mashup.Controls {
	public class PhoneApplicationPage : Microsoft.Phone.Controls.PhoneApplicationPage {
		public PhoneApplicationPage() {
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
			base.OnNavigatedTo(e);

			if (this.ApplicationBar != null) {
				// Needs some channel above 40 and some channel below 215. For example, (20,30,50)
				// is applied, (10,10,10) fails the first test, and (250,250,250) fails the second.
				if (40 < ZenriTor.Phone.Application.ViewModel.HeaderBackgroundColor.R || 40 < ZenriTor.Phone.Application.ViewModel.HeaderBackgroundColor.G || 40 < ZenriTor.Phone.Application.ViewModel.HeaderBackgroundColor.B) {
					if (215 > ZenriTor.Phone.Application.ViewModel.HeaderBackgroundColor.R || 215 > ZenriTor.Phone.Application.ViewModel.HeaderBackgroundColor.G || 215 > ZenriTor.Phone.Application.ViewModel.HeaderBackgroundColor.B) {
						this.ApplicationBar.BackgroundColor = ZenriTor.Phone.Application.ViewModel.HeaderBackgroundColor;
					}
				}
			}
		}
	}
}
