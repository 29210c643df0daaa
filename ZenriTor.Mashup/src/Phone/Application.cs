using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Phone {
	/// <summary>
	/// Phone application base: holds the view model that every page reads, sets up the root frame
	/// and keeps the state file on deactivation and closing.
	/// </summary>
	public class Application : System.Windows.Application {
		protected static MainViewModel viewModel;

		public static MainViewModel ViewModel {
			get { return viewModel; }
		}

		/// <summary>
		/// The root frame of the phone application.
		/// </summary>
		public PhoneApplicationFrame RootFrame { get; private set; }

		private bool phoneApplicationInitialized = false;

		/// <summary>
		/// Creates the frame without showing it; it becomes the root visual on its first
		/// navigation, so the splash screen stays until the first page is ready.
		/// </summary>
		protected void InitializePhoneApplication() {
			if (phoneApplicationInitialized)
				return;

			RootFrame = new PhoneApplicationFrame();
			RootFrame.Navigated += CompleteInitializePhoneApplication;
			RootFrame.NavigationFailed += RootFrame_NavigationFailed;

			phoneApplicationInitialized = true;
		}

		private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e) {
			if (RootVisual != RootFrame)
				RootVisual = RootFrame;

			RootFrame.Navigated -= CompleteInitializePhoneApplication;
		}

		private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e) {
			if (Debugger.IsAttached) {
				// A navigation has failed; break into the debugger
				Debugger.Break();
			}
		}

		protected void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e) {
			if (Debugger.IsAttached) {
				// An unhandled exception has occurred; break into the debugger
				Debugger.Break();
			}
		}

		protected void Application_Launching(object sender, LaunchingEventArgs e) {
		}

		protected void Application_Activated(object sender, ActivatedEventArgs e) {
		}

		protected void Application_Deactivated(object sender, DeactivatedEventArgs e) {
			ViewModel.WriteToIsoStore();
		}

		protected void Application_Closing(object sender, ClosingEventArgs e) {
			ViewModel.WriteToIsoStore();
		}
	}
}
