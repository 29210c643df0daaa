using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using System.Runtime.Serialization.Json;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using ZenriTor.Mashup.Model.Config;
using FlurryWP7SDK.Models;


namespace ZenriTor.Mashup {
	public partial class App : Application {
		/// <summary>
		/// State key for the time of the last deactivation, used to throttle tally requests after
		/// reactivation.
		/// </summary>
		private const string DEACTIVATION_TICKS = "DEACTIVATION_TICKS";
		private long _deactivationTicks;

		//Constructor
		public App() {
			UnhandledException += Application_UnhandledException;

			InitializeComponent();

			// Show graphics profiling information while debugging.
			if (System.Diagnostics.Debugger.IsAttached) {
				// Display the current frame rate counters.
				Current.Host.Settings.EnableFrameRateCounter = true;

				// Disable the application idle detection by setting the UserIdleDetectionMode property of the
				// application's PhoneApplicationService object to Disabled.
				// Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
				// and consume battery power when the user is not using the phone.
				PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
			}

			// Standard Silverlight initialization
			InitializeComponent();

			// Phone-specific initialization
			InitializePhoneApplication();
		}

		private static bool ResourceStreamExists(string uri) {
			try {
				StreamResourceInfo info = Application.GetResourceStream(new Uri(uri, UriKind.Relative));
				info.Stream.Close();
				return true;
			} catch (Exception) {
				return false;
			}
		}

		//Code to execute when the application is launching (eg, from Start)
		//This code will not execute when the application is reactivated
		private void Application_Launching(object sender, LaunchingEventArgs e) {
			// The base handler runs first; config is then loaded before analytics and the tally
			// use the view model.
			base.Application_Launching(sender, e);

			this.LoadConfig();

			if (ViewModel.FromMarketplace) {
				FlurryWP7SDK.Api.StartSession("YOUR_FLURRY_API_KEY");
			}

			ViewModel.PerformTallyRequest();
		}

		void SessionTracking() {
			// Retrieve device ID
			object uniqueId;
			if (DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out uniqueId)) {
				string id = System.Convert.ToBase64String((byte[])uniqueId).Substring(0, 20);
			}
		}

		//Code to execute when the application is activated (brought to foreground)
		//This code will not execute when the application is first launched
		private void Application_Activated(object sender, ActivatedEventArgs e) {
			base.Application_Activated(sender, e);

			// Config is reloaded on activation since the process may have been ended while in the
			// background.
			this.LoadConfig();

			// Ensure that required application state is restored
			LoadTransientState();

			if (ViewModel.FromMarketplace) {
				FlurryWP7SDK.Api.StartSession("YOUR_FLURRY_API_KEY");
			}

			// A tally request is sent only when at least 10 seconds passed since deactivation, so
			// quick switches away and back are not counted again.
			long ticksNow = DateTime.Now.Ticks;
			double secondsSinceLastDeactivation = new TimeSpan(ticksNow - _deactivationTicks).TotalSeconds;
			if (secondsSinceLastDeactivation >= 10) {
				ViewModel.PerformTallyRequest();
			}
		}

		//Code to execute when the application is deactivated (sent to background)
		//This code will not execute when the application is closing
		private void Application_Deactivated(object sender, DeactivatedEventArgs e) {
			// Ensure that required application state is persisted.
			SaveTransientState();
			base.Application_Deactivated(sender, e);
		}

		//Code to execute when the application is closing (eg, user hit Back)
		//This code will not execute when the application is deactivated
		private void Application_Closing(object sender, ClosingEventArgs e) {
			base.Application_Closing(sender, e);
		}

		#region Restore and save critical state
		private void LoadTransientState() {
			ViewModel.RestoreState();

			// The cast throws if the key is missing from the state, so SaveTransientState must
			// have run during deactivation.
			_deactivationTicks = (long)PhoneApplicationService.Current.State[DEACTIVATION_TICKS];
		}

		private void SaveTransientState() {
			// The time is stored before the view model saves its state, and the base handler runs
			// after both.
			PhoneApplicationService.Current.State[DEACTIVATION_TICKS] = System.DateTime.Now.Ticks;

			ViewModel.SaveState();
		}

		#endregion
	}
}
