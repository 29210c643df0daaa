/*
 * Loads the app's configuration into the shared view model and applies it to the XAML resources;
 * the App class calls LoadConfig on both launch and activation. A cached copy in isolated storage
 * wins when present; otherwise the bundled JSON file is deserialized, turned into a MainViewModel
 * with colors, brushes and modules, and written to the cache for later starts. Either way, the
 * final step copies the view model's colors and display name into merged resource dictionary 1, so
 * pages styled from those keys follow the configuration.
 */
using System;
using System.Runtime.Serialization.Json;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Media;
using System.Diagnostics;
using ZenriTor.Mashup.Model.Config;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Mashup {
	public class Application : Phone.Application {
		public const string bin_app_config_file = MainViewModel.ConfigFileName;
		public const string json_app_config_file = "app_config.json";

		/// <summary>
		/// Both branches must leave a populated view model, because the resource updates after the
		/// if/else read ViewModel unconditionally.
		/// </summary>
		protected void LoadConfig() {
			if (IsolatedStorageFile.GetUserStoreForApplication().FileExists(bin_app_config_file)) {
				viewModel = MainViewModel.ReadConfigFromIsoStore();
			} else {
				try {
					// Any failure from here on, whether a missing resource, bad JSON or a
					// duplicate module key, is handled by the catch below.
					StreamResourceInfo res = Application.GetResourceStream(new Uri(json_app_config_file, UriKind.Relative));

					DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ZenriTor.Mashup.Model.Config.Config));

					ZenriTor.Mashup.Model.Config.Config config;

					// Deserialize the JSON configuration to an instance of Config
					using (Stream configStream = res.Stream) {
						config = (ZenriTor.Mashup.Model.Config.Config)ser.ReadObject(configStream);
					}

					viewModel = new MainViewModel(config);

					// The configured header image value only decides whether a banner is shown;
					// the path used is always the fixed name HeaderBanner.png.
					ViewModel.HeaderImage = String.IsNullOrEmpty(config.Configuration.HeaderImage) ? String.Empty : "HeaderBanner.png";

					if (!String.IsNullOrEmpty(config.Application.DisplayName)) {
						ViewModel.Application.DisplayName = config.Application.DisplayName;
					}

					// Each channel is cast to byte, so configured values are expected in 0–255.
					// Alpha is fixed at 255, making every color fully opaque.
					ViewModel.HeaderTitleBackgroundColor = Color.FromArgb(255, (byte)config.Configuration.HeaderTitleBgRed, (byte)config.Configuration.HeaderTitleBgGreen, (byte)config.Configuration.HeaderTitleBgBlue);
					ViewModel.HeaderTitleBackgroundBrush = new SolidColorBrush(ViewModel.HeaderTitleBackgroundColor);
					ViewModel.HeaderBackgroundColor = Color.FromArgb(255, (byte)config.Configuration.HeaderBgRed, (byte)config.Configuration.HeaderBgGreen, (byte)config.Configuration.HeaderBgBlue);
					ViewModel.RowTitleColor = Color.FromArgb(255, (byte)config.Configuration.RowTitleRed, (byte)config.Configuration.RowTitleGreen, (byte)config.Configuration.RowTitleBlue);
					ViewModel.RowTitleBrush = new SolidColorBrush(ViewModel.RowTitleColor);
					ViewModel.RowDescriptionColor = Color.FromArgb(255, (byte)config.Configuration.RowDescRed, (byte)config.Configuration.RowDescGreen, (byte)config.Configuration.RowDescBlue);
					ViewModel.RowDescriptionBrush = new SolidColorBrush(ViewModel.RowDescriptionColor);

					// Modules are keyed by PrimaryKey, so a duplicate key makes Add throw and the
					// whole load fail through the catch.
					ViewModel.Modules = new System.Collections.Generic.Dictionary<string, ModuleViewModel>();
					ModuleViewModel mvm;
					foreach (Module m in config.Modules) {
						mvm = new ModuleViewModel();
						mvm.Type = m.Fields.Type;
						mvm.Name = m.Fields.Name;
						mvm.PrimaryKey = m.PrimaryKey;
						mvm.Url = m.Fields.Url;

						// A module whose icon is not packaged under moduleicons falls back to
						// moduleicons/default.png.
						if (ResourceStreamExists("moduleicons/" + m.Fields.Icon)) {
							mvm.Icon = "moduleicons/" + m.Fields.Icon;
						} else {
							mvm.Icon = "moduleicons/default.png";
						}
						ViewModel.Modules.Add(mvm.PrimaryKey, mvm);
						// The count is checked after Add, so exactly the first four modules in
						// config order become favorites (counts 1 to 4).
						if (ViewModel.Modules.Count <= 4) {
							ViewModel.FavoriteModules.Add(mvm);
						}
					}
					Debug.WriteLine("Modules: " + ViewModel.Modules.Count);

					// write the config to isolated storage so we have a persistent copy of it
					MainViewModel.WriteConfigToIsoStore(viewModel);
				} catch (Exception) {
					// while debugging, the development version of the app config will be used
					// delete it if it was somehow corrupted post-packaging
					if (IsolatedStorageFile.GetUserStoreForApplication().FileExists(bin_app_config_file)) {
						IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(bin_app_config_file);
					}
					// The exception is rethrown after deleting the cache, so a failed load
					// leaves no cached config behind.
					throw;
				}
			}

			// load up xaml colors
			(Application.Current.Resources.MergedDictionaries[1]["resGarbeDexAppHeaderColor"] as SolidColorBrush).Color = ViewModel.HeaderBackgroundColor;
			(Application.Current.Resources.MergedDictionaries[1]["resGarbeDexAppRowTitleColor"] as SolidColorBrush).Color = ViewModel.RowTitleColor;
			(Application.Current.Resources.MergedDictionaries[1]["resGarbeDexAppDescriptionColor"] as SolidColorBrush).Color = ViewModel.RowDescriptionColor;

			// update the display name in case a cached copy of the configu file was loaded
			Application.Current.Resources.MergedDictionaries[1].Remove("resApplicationTitle");
			// The key is removed first because ResourceDictionary.Add throws when the key already
			// exists, as it does after an earlier load.
			Application.Current.Resources.MergedDictionaries[1].Add("resApplicationTitle", ViewModel.Application.DisplayName);
		}

		/// <summary>
		/// Returns true only if the relative resource can be opened and its stream closed. Any
		/// exception on the way returns false, including one from reading Stream on a missing
		/// resource.
		/// </summary>
		private static bool ResourceStreamExists(string uri) {
			try {
				StreamResourceInfo info = Application.GetResourceStream(new Uri(uri, UriKind.Relative));
				info.Stream.Close();
				return true;
			} catch (Exception) {
				return false;
			}
		}
	}
}
