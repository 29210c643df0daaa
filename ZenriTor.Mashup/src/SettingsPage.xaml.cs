/*
 * Settings screen bound to the shared application view model: it shows the executing assembly's
 * version, keeps the portrait header hidden in landscape, mirrors the screenshot button setting in
 * a checkbox, can wipe the app's isolated storage after confirmation, and can save a screenshot of
 * itself. The header is set both on arrival, from the frame's orientation, and on each later
 * orientation change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ZenriTor.Mashup.ViewModel;

using System.Reflection;
using System.IO.IsolatedStorage;
using ZenriTor.Mashup.Controls;

namespace ZenriTor.Mashup
{
    public partial class SettingsPage : ZenriTor.Mashup.Controls.PhoneApplicationPage
    {
        public SettingsPage()
        {
            // The view model is set before InitializeComponent, so it is already in place when the
            // XAML is built.
            this.DataContext = ZenriTor.Phone.Application.ViewModel;
            InitializeComponent();
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            // Both landscape sides hide the portrait header; any other orientation shows it.
            if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Visible;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //retrieve DLL assembly version
            AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            // ToString(4) gives all four version parts, for example 1.2.0.5.
            lblAssemblyValue.Text = assemblyName.Version.ToString(4);

            #region Set Orientation

            // OnOrientationChanged runs only on a change, so a page opened already in landscape
            // gets its header state here from the root frame.
            PageOrientation currentOrientation = (Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame).Orientation;

            if (currentOrientation == PageOrientation.LandscapeLeft || currentOrientation == PageOrientation.LandscapeRight)
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                PortraitHeader.Visibility = System.Windows.Visibility.Visible;
            }

            #endregion

            // The checkbox is set from the current setting on each visit.
            cbScreenshotButtonVisibility.IsChecked = ZenriTor.Phone.Application.ViewModel.ScreenshotButtonVisibility == Visibility.Visible;
        }

        private void btnClearData_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult r = MessageBox.Show("Are you sure you want to clear the local data cache?", ZenriTor.Phone.Application.ViewModel.Application.DisplayName, MessageBoxButton.OKCancel);
            
            if (r == MessageBoxResult.OK)
            {
                // Remove deletes the application's whole isolated store and everything in it, and
                // happens only after OK.
                IsolatedStorageFile.GetUserStoreForApplication().Remove();
            }
        }

        private void SupportContact_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cbScreenshotButtonVisibility_Checked(object sender, RoutedEventArgs e)
        {
            // Reads IsChecked instead of assuming checked, so one handler can set either Visible
            // or Collapsed.
            if (cbScreenshotButtonVisibility.IsChecked.Value)
            {
                ZenriTor.Phone.Application.ViewModel.ScreenshotButtonVisibility = Visibility.Visible;
            }
            else
            {
                ZenriTor.Phone.Application.ViewModel.ScreenshotButtonVisibility = Visibility.Collapsed;
            }
        }

        private void btnScreenshot_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).Visibility = Visibility.Collapsed;
            // The button is hidden while GarbeDexSupport captures the whole page, so it is not in
            // the image, and returns once the save and its message have finished.
            GarbeDexSupport.SaveToGallery(this, ZenriTor.Phone.Application.ViewModel.Application.DisplayName + " Screenshot " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
            (sender as Button).Visibility = Visibility.Visible;
        }
    }
}
