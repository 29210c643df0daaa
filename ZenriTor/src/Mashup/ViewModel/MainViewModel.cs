/*
 * Holds app-wide settings (ad flags, build identifiers, theme colours, the module dictionary and
 * favourites) and the navigation state (current item, module and module number) for data binding.
 * ReadConfiguration fills the settings from a parsed Config. WriteConfig and ReadConfig store them
 * in app_config.dat. Write and Read store the navigation state in app_state.dat. SaveState and
 * RestoreState move the same state through PhoneApplicationService.Current.State. The tally region
 * builds a hashed download-logging URL and sends it. When offline, it queues the URL in
 * sessions_history.dat for the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using ZenriTor.Crypto;
using ZenriTor.Mashup.Model;
using Config = ZenriTor.Mashup.Model.Config.Config;

namespace ZenriTor.Mashup.ViewModel
{
    public class MainViewModel : Model.ModelBase, IBinarySerializable
    {
        /// <summary>
        /// The two files use different formats. The config file holds WriteConfig output and the
        /// state file holds Write output, so neither can be read with the other's reader.
        /// </summary>
        public const string ConfigFileName = "app_config.dat";
        public const string StateFileName = "app_state.dat";

        /// <summary>
        /// These keys are shared by SaveState and RestoreState and must be identical in both.
        /// </summary>
        const string CURRENT_ITEM = "CURRENT_ITEM";
        const string CURRENT_MODULE_NUMBER = "CURRENT_MODULE_NUMBER";
        const string CURRENT_MODULE = "CURRENT_MODULE";
        const string RSS_MODULES = "RSS_MODULES";

        const string DisconnectTimestamp = "DisconnectTimestamp";

        /// <summary>
        /// Stores the tally URLs that have not been sent yet, as a string list written by
        /// SetSessionsHistory.
        /// </summary>
        const string SESSIONS_HISTORY_FILE_NAME = "sessions_history.dat";

        private bool _hasAd;
        private bool _isAdTestMode;
        private List<ModuleViewModel> _favoriteModules;
        private Color _headerBackgroundColor;
        private Color _headerTitleBackgroundColor;
        private Color _rowTitleColor;
        private Color _rowDescriptionColor;
        private Visibility _adVisibility = Visibility.Collapsed;
        private Visibility _screenshotButtonVisibility = Visibility.Collapsed;
        private string _headerImage = String.Empty;
        /// <summary>
        /// Read assigns this field directly and then assigns it again through CurrentModule.
        /// </summary>
        public ModuleViewModel _currentModule;

        public string AppVersion { get; private set; }
        public string AppId { get; private set; }
        public string BuildId { get; private set; }
        public string GarbeDexHost { get; private set; }
        public string AdTag1 { get; private set; }
        public string AdTag2 { get; private set; }
        public bool FromMarketplace { get; private set; }

        /// <summary>
        /// Raises no change notification. AdVisibility is the bindable flag that ReadConfiguration
        /// sets alongside it.
        /// </summary>
        public virtual bool HasAd
        {
            get
            {
                return _hasAd;
            }
            private set
            {
                if (value != _hasAd)
                {
                    _hasAd = value;
                }
            }
        }

        public virtual bool IsAdTestMode
        {
            get
            {
                return _isAdTestMode;
            }
            private set
            {
                _isAdTestMode = value;
            }
        }

        public Visibility AdVisibility
        {
            get
            {
                return _adVisibility;
            }
            private set
            {
                if (value != _adVisibility)
                {
                    _adVisibility = value;
                    RaisePropertyChanged("AdVisibility");
                }
            }
        }
        
        public Visibility ScreenshotButtonVisibility
        {
            get
            {
                return _screenshotButtonVisibility;
            }
            set
            {
                if (value != _screenshotButtonVisibility)
                {
                    _screenshotButtonVisibility = value;
                    RaisePropertyChanged("ScreenshotButtonVisibility");
                }
            }
        }
        
        public List<ModuleViewModel> FavoriteModules
        {
            get { return _favoriteModules; }
            set
            {
                _favoriteModules = value;
            }
        }

        public string HeaderImage
        {
            get
            {
                return _headerImage;
            }
            set
            {
                _headerImage = value;
            }
        }

        /// <summary>
        /// HeaderVisibility and HeaderInverseVisibility are always opposites, both computed from
        /// HeaderImage on each read. HeaderImage raises no notification, so bindings see a new
        /// image only when they re-read these properties.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(HeaderImage))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        
        public Visibility HeaderInverseVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(HeaderImage))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }   
        }
        
        public Color HeaderBackgroundColor
        {
            get
            {
                return _headerBackgroundColor;
            }
            set
            {
                // Each colour setter builds a fresh SolidColorBrush, so the paired brush property
                // matches the colour after every assignment, including those made in ReadConfig.
                _headerBackgroundColor = value;
                HeaderBackgroundBrush = new SolidColorBrush(value);
            }
        }
        
        public Brush HeaderBackgroundBrush { get; private set; }
        
        public Color HeaderTitleBackgroundColor
        {
            get
            {
                return _headerTitleBackgroundColor;
            }
            set
            {
                _headerTitleBackgroundColor = value;
                HeaderTitleBackgroundBrush = new SolidColorBrush(value);
            }
        }

        public Brush HeaderTitleBackgroundBrush { get; set; }

        public Color RowTitleColor
        {
            get
            {
                return _rowTitleColor;
            }
            set
            {
                _rowTitleColor = value;
                RowTitleBrush = new SolidColorBrush(value);
            }
        }

        public Brush RowTitleBrush { get; set; }

        public Color RowDescriptionColor
        {
            get
            {
                return _rowDescriptionColor;
            }
            set
            {
                _rowDescriptionColor = value;
                RowDescriptionBrush = new SolidColorBrush(value);
            }
        }
        public Brush RowDescriptionBrush { get; set; }

        public Dictionary<string, ModuleViewModel> Modules { get; set; }

        public ModuleViewModel CurrentModule
        {
            get
            {
                return _currentModule;
            }
            set
            {
                _currentModule = value;
                RaisePropertyChanged("CurrentModule");
            }
        }

        public int CurrentModuleNumber { get; set; }

        public ItemViewModel CurrentItem { get; set; }

        public ApplicationViewModel Application { get; set; }

        public MainViewModel()
        {
            Modules = new Dictionary<string, ModuleViewModel>();
            // The collections are created here so that ReadConfig and RestoreState can Add to
            // Modules and FavoriteModules without null checks.
            CurrentModule = new ModuleViewModel();
            FavoriteModules = new List<ModuleViewModel>();
            Application = new ApplicationViewModel();
        }

        public MainViewModel(Model.Config.Config config)
        {
            Modules = new Dictionary<string, ModuleViewModel>();
            CurrentModule = new ModuleViewModel();
            FavoriteModules = new List<ModuleViewModel>();
            Application = new ApplicationViewModel();
            ReadConfiguration(config);
        }
        
        /// <summary>
        /// Copies display name, app info, ad settings, host and build identifiers from a parsed
        /// Config and returns this for chaining. Theme colours and modules are not touched here.
        /// </summary>
        public MainViewModel ReadConfiguration(Config config)
        {
            Application.DisplayName = config.Application.DisplayName;
            Application.ApplicationInfo = config.ApplicationInfo;

            HasAd = config.Configuration.HasAd;
            // The ad tags and test mode are copied only when ads are on. Otherwise they keep their
            // previous values, which are null on a new instance.
            if (HasAd)
            {
                AdTag1 = config.Configuration.AdTag1;
                AdTag2 = config.Configuration.AdTag2;
                IsAdTestMode = config.Configuration.IsAdTestMode;
                AdVisibility = Visibility.Visible;
            }
            else
            {
                AdVisibility = Visibility.Collapsed;
            }

            GarbeDexHost = config.GarbeDexHost;
            // "unknown" remains when the config has no Build or Pk. With VersionNumber "1.2",
            // AppVersion becomes "1.2.unknown", or "1.2.345" when Pk is "345". AppId is assigned
            // only when Build.Fields.Application is non-empty.
            BuildId = "unknown";
            if (config.Build != null)
            {
                if (config.Build.Fields != null && !String.IsNullOrEmpty(config.Build.Fields.Application))
                {
                    AppId = config.Build.Fields.Application;
                }
                if (!String.IsNullOrEmpty(config.Build.Pk))
                {
                    BuildId = config.Build.Pk;
                }
            }
            AppVersion = config.Application.VersionNumber + "." + BuildId;

            // EmulateMarketplace forces true. Otherwise the result depends only on whether the
            // header file loads: any exception while loading, such as a missing or malformed file,
            // gives false.
            if (config.EmulateMarketplace)
            {
                FromMarketplace = true;
            }
            else
            {
                try
                {
                    XDocument.Load("WMAppPRHeader.xml");
                    FromMarketplace = true;
                }
                catch
                {
                    FromMarketplace = false;
                }
            }

            return this;
        }

        /// <summary>
        /// Layout is: a bool for "has item", then the item if present; a bool that is true when
        /// there is no module, then the module config if present; then an Int32 module number. Read
        /// consumes the same order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            // Write the current item
            writer.Write(CurrentItem != null);
            if (CurrentItem != null)
            {
                writer.Write<ItemViewModel>(CurrentItem);
            }

            // Write the current module
            writer.Write(CurrentModule == null);
            // The module flag is inverted relative to the item flag. Read's hasNoCurrentModule
            // relies on this.
            if (CurrentModule != null)
            {
                CurrentModule.WriteConfig(writer);
            }

            // Write the current module number
            writer.Write(CurrentModuleNumber);
        }

        /// <summary>
        /// Writes four bytes in A, R, G, B order, which matches the argument order of
        /// Color.FromArgb used in ReadConfig.
        /// </summary>
        private void WriteColor(BinaryWriter writer, Color color)
        {
            writer.Write(color.A);
            writer.Write(color.R);
            writer.Write(color.G);
            writer.Write(color.B);
        }

        public void Read(BinaryReader reader)
        {
            var hasCurrentItem = reader.ReadBoolean();
            if (hasCurrentItem)
            {
                CurrentItem = BinarySerializerExtensions.ReadGeneric<ItemViewModel>(reader);
            }

            var hasNoCurrentModule = reader.ReadBoolean();
            if (hasNoCurrentModule == false)
            {
                // Setting the property after ReadConfig finishes raises the CurrentModule change
                // notification only once the module is fully loaded.
                _currentModule = new ModuleViewModel();
                _currentModule.ReadConfig(reader);
                CurrentModule = _currentModule;
            }

            // PeekChar returns -1 at end of stream. A state stream that ends after the module
            // section therefore leaves CurrentModuleNumber unchanged instead of throwing
            // EndOfStreamException.
            if (reader.PeekChar() != -1)
            {
                CurrentModuleNumber = reader.ReadInt32();
            }
        }

        /// <summary>
        /// When no state file exists, the given instance is returned unchanged.
        /// </summary>
        public static MainViewModel ReadStateFromIsoStore(MainViewModel mainViewModel)
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists(StateFileName))
                {
                    using (var file = iso.OpenFile(StateFileName, FileMode.Open, FileAccess.Read))
                    {
                        using (var reader = new BinaryReader(file))
                        {
                            mainViewModel.Read(reader);
                        }
                    }
                }
            }

            return mainViewModel;
        }

        public void WriteToIsoStore()
        {
            WriteToIsoStore(this);
        }

        public static void WriteToIsoStore(MainViewModel mainViewModel)
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file, so each call replaces the whole
                // previous state.
                using (var file = iso.OpenFile(StateFileName, FileMode.Create, FileAccess.Write))
                {
                    using (var writer = new BinaryWriter(file))
                    {
                        mainViewModel.Write(writer);
                    }
                }
            }
        }

        /// <summary>
        /// Must read fields in exactly the order WriteConfig writes them; any change to one must be
        /// mirrored in the other. Modules are added with Dictionary.Add, so a key already present
        /// throws ArgumentException. This is why ReadConfigFromIsoStore calls it on a new instance.
        /// </summary>
        public MainViewModel ReadConfig(BinaryReader reader)
        {
            FromMarketplace = reader.ReadBoolean();

            AppVersion = reader.ReadString();
            GarbeDexHost = reader.ReadString();
            AppId = reader.ReadString();
            BuildId = reader.ReadString();

            HasAd = reader.ReadBoolean();
            // The two tags and the test flag are present in the stream only when the preceding
            // bool is true, matching WriteConfig.
            if (HasAd)
            {
                AdTag1 = reader.ReadString();
                AdTag2 = reader.ReadString();
                IsAdTestMode = reader.ReadBoolean();
            }
            
            Application = BinarySerializerExtensions.ReadGeneric<ApplicationViewModel>(reader);
            HeaderImage = reader.ReadString();
            // C# evaluates arguments left to right, so the four ReadByte calls yield A, R, G, B in
            // the order WriteColor wrote them.
            HeaderBackgroundColor = Color.FromArgb(
                reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte()
            );
            HeaderTitleBackgroundColor = Color.FromArgb(
                reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte()
            );
            RowTitleColor = Color.FromArgb(
                reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte()
            );
            RowDescriptionColor = Color.FromArgb(
                reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte()
            );
        
            // Each module entry is its dictionary key followed by the module's own config.
            var modulesCount = reader.ReadInt32();
            for (int i = 0; i < modulesCount; i++)
            {
                var key = reader.ReadString();
                var module = new ModuleViewModel();
                module.ReadConfig(reader);
                Modules.Add(key, module);
            }

            // Favourites are written without keys, so they are read back as a plain list in the
            // stored order.
            modulesCount = reader.ReadInt32();
            for (int i = 0; i < modulesCount; i++)
            {
                var favoriteModule = new ModuleViewModel();
                favoriteModule.ReadConfig(reader);
                FavoriteModules.Add(favoriteModule);
            }
            
            return this;
        }

        /// <summary>
        /// BinaryWriter.Write(string) throws on null. AppVersion, GarbeDexHost, AppId, BuildId and
        /// HeaderImage must be set before calling, and both ad tags must be set when ads are on.
        /// </summary>
        public void WriteConfig(BinaryWriter writer)
        {
            // Marketplace check
            writer.Write(FromMarketplace);

            // App version
            writer.Write(AppVersion);
            writer.Write(GarbeDexHost);
            writer.Write(AppId);
            writer.Write(BuildId);

            // Ad Tag
            writer.Write(HasAd);
            if (HasAd)
            {
                writer.Write(AdTag1);
                writer.Write(AdTag2);
                writer.Write(IsAdTestMode);
            }

            // The application element
            writer.Write<ApplicationViewModel>(Application);

            // Theme
            writer.Write(HeaderImage);
            // The four colours take 16 bytes in total and follow the header image string.
            WriteColor(writer, HeaderBackgroundColor);
            WriteColor(writer, HeaderTitleBackgroundColor);
            WriteColor(writer, RowTitleColor);
            WriteColor(writer, RowDescriptionColor);

            // Modules
            writer.Write(Modules.Count);
            // Dictionary enumeration order decides the stored order. ReadConfig re-adds the
            // entries by key, so lookups do not depend on that order.
            foreach (var module in Modules)
            {
                writer.Write(module.Key);
                module.Value.WriteConfig(writer);
            }
            writer.Write(FavoriteModules.Count);
            foreach(var module in FavoriteModules)
            {
                module.WriteConfig(writer);
            }
        }

        /// <summary>
        /// Returns a default instance with empty collections and null strings when the config file
        /// does not exist.
        /// </summary>
        public static MainViewModel ReadConfigFromIsoStore()
        {
            var mainViewModel = new MainViewModel();
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists(ConfigFileName))
                {
                    using (var file = iso.OpenFile(ConfigFileName, FileMode.Open, FileAccess.Read))
                    {
                        using (var reader = new BinaryReader(file))
                        {
                            mainViewModel = mainViewModel.ReadConfig(reader);
                        }
                    }
                }
            }

            return mainViewModel;
        }

        public static void WriteConfigToIsoStore(MainViewModel mainViewModel)
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var file = iso.OpenFile(ConfigFileName, FileMode.Create, FileAccess.Write))
                {
                    using (var writer = new BinaryWriter(file))
                    {
                        mainViewModel.WriteConfig(writer);
                    }
                }
            }
        }

        /// <summary>
        /// Clears RssItems and AlbumItems on the current module and on every module before storing
        /// them. These are the live objects, so their loaded items are dropped from memory as well.
        /// The state dictionary receives references to CurrentItem, CurrentModule and Modules.
        /// </summary>
        public void SaveState()
        {
            PhoneApplicationService.Current.State[CURRENT_ITEM] = CurrentItem;
            if (CurrentModule != null)
            {
                CurrentModule.RssItems = null;
                CurrentModule.AlbumItems = null;
                PhoneApplicationService.Current.State[CURRENT_MODULE] = CurrentModule;
            }
            PhoneApplicationService.Current.State[CURRENT_MODULE_NUMBER] = CurrentModuleNumber;
            foreach (var module in Modules)
            {
                module.Value.RssItems = null;
                module.Value.AlbumItems = null;
            }
            PhoneApplicationService.Current.State[RSS_MODULES] = Modules;
            // Saves the data provider's static disconnect time so RestoreState can put it back
            // after the app resumes.
            PhoneApplicationService.Current.State[DisconnectTimestamp] = FeedModuleDataProvider.LastDisconnectExceptionTime;
        }

        /// <summary>
        /// The item, module and number are restored only when their keys exist. RSS_MODULES and
        /// DisconnectTimestamp are read without a key check, so SaveState must have run first.
        /// </summary>
        public void RestoreState()
        {
            if (PhoneApplicationService.Current.State.ContainsKey(CURRENT_ITEM))
            {
                CurrentItem = (ItemViewModel) PhoneApplicationService.Current.State[CURRENT_ITEM];
            }
            if (PhoneApplicationService.Current.State.ContainsKey(CURRENT_MODULE))
            {
                CurrentModule = (ModuleViewModel) PhoneApplicationService.Current.State[CURRENT_MODULE];
            }
            if (PhoneApplicationService.Current.State.ContainsKey(CURRENT_MODULE_NUMBER))
            {
                CurrentModuleNumber = (int) PhoneApplicationService.Current.State[CURRENT_MODULE_NUMBER];
            }
            Modules = (Dictionary<string, ModuleViewModel>) PhoneApplicationService.Current.State[RSS_MODULES];
            // Replaces the dictionary entry whose PrimaryKey matches CurrentModule with the
            // CurrentModule instance, so both refer to one object. The break ends the enumeration
            // right after the dictionary is changed.
            foreach (var moduleKVP in Modules)
            {
                if (moduleKVP.Value.PrimaryKey == CurrentModule.PrimaryKey)
                {
                    Modules[moduleKVP.Key] = CurrentModule;
                    break;
                }
            }
            // FavoriteModules is rebuilt to contain every entry of Modules, in dictionary
            // enumeration order.
            FavoriteModules.Clear();
            foreach (var module in Modules)
            {
                FavoriteModules.Add(Modules[module.Key]);
            }
            FeedModuleDataProvider.LastDisconnectExceptionTime = (DateTime) PhoneApplicationService.Current.State[DisconnectTimestamp];
        }

        #region Tally calls

        public bool GetIsNetworkAvailable()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Loads the pending history and builds the current link. When a network is available, it
        /// starts requests for every pending link and the current link, then clears the pending
        /// list. Otherwise it appends the current link to the list. In both cases the history is
        /// saved.
        /// </summary>
        public void PerformTallyRequest()
        {
            var history = GetSessionsHistory();

            var currentTallyLink = GenerateCurrentTallyLink();

            if (GetIsNetworkAvailable())
            {
                // Make requests for all previously unsuccessful tally links
                for (int i = 0; i < history.GetPendingTallyLinksCount(); i++)
                {
                    try
                    {
                        // Each request starts asynchronously, and its outcome is only consumed by
                        // HandleTallyResponse. If creating the Uri or the request throws, only
                        // that link is skipped; it is still removed by ClearPendingTallyLinks
                        // below.
                        var previousTallyRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(history.GetPendingTallyLinkAt(i)));
                        previousTallyRequest.BeginGetResponse(new AsyncCallback(HandleTallyResponse), previousTallyRequest);
                    }
                    catch (Exception)
                    {
                        // Ignore this tally; nothing to do here, just continue
                    }
                }
                // Clear pending tally links
                history.ClearPendingTallyLinks();

                // Make request for the current tally link
                var currentTallyRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(currentTallyLink));
                currentTallyRequest.BeginGetResponse(new AsyncCallback(HandleTallyResponse), currentTallyRequest);

            }
            else
            {
                // The link is sent on a later call that finds a network.
                history.AddPendingTallyLink(currentTallyLink);
            }

            // In the online branch this saves an empty pending list.
            SetSessionsHistory(history);
        }

        /// <summary>
        /// Returns an empty history when the file is missing or ReadList returns null.
        /// </summary>
        private SessionsHistory GetSessionsHistory()
        {
            SessionsHistory history;
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists(SESSIONS_HISTORY_FILE_NAME))
                {
                    using (var file = iso.OpenFile(SESSIONS_HISTORY_FILE_NAME, FileMode.Open, FileAccess.Read))
                    {
                        using (var reader = new BinaryReader(file))
                        {
                            var pendingTallyLinks = reader.ReadList();
                            history = pendingTallyLinks != null ? new SessionsHistory(pendingTallyLinks) : new SessionsHistory();
                        }
                    }
                }
                else
                {
                    history = new SessionsHistory();
                }
                
            }

            return history;
        }

        private void SetSessionsHistory(SessionsHistory history)
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var file = iso.OpenFile(SESSIONS_HISTORY_FILE_NAME, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    using (var writer = new BinaryWriter(file))
                    {
                        // Copies the pending links into a List before writing them with WriteList.
                        var pendingTallyLinks = new List<string>(history.GetPendingTallyLinks());

                        writer.WriteList(pendingTallyLinks);
                    }
                }
            }
        }

        private byte[] GetDeviceID()
        {
            // Returns the platform's unique device identifier as a byte array, which
            // GenerateCurrentTallyLink hex-encodes.
            return (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
        }

        /// <summary>
        /// The udid is the hex of the device id, two characters per byte. The signature is MD5 over
        /// the UTF-8 bytes of a fixed prefix plus udid plus AppId. Its 16 bytes become 32 hex
        /// characters, upper-cased into the k parameter. The query values are inserted without URL
        /// escaping.
        /// </summary>
        private string GenerateCurrentTallyLink()
        {
            var deviceId = GetDeviceID();
            var udid = Hex.ToHexString(deviceId);
            var message = "TALLY_SALT_PLACEHOLDER" + udid + AppId;

            var digest = ComputeMD5Hash(message);
            var hexDigest = Hex.ToHexString(digest);

            return string.Format("{0}/analytics/log_application_download?udid={1}&app={2}&build={3}&k={4}",
                                 GarbeDexHost, udid, AppId, BuildId, hexDigest.ToUpperInvariant());
        }

        /// <summary>
        /// Uses the BouncyCastle digest pattern: feed the bytes, size the output from GetDigestSize
        /// (16 for MD5), and let DoFinal write the hash.
        /// </summary>
        private byte[] ComputeMD5Hash(string message)
        {
            var inputBytes = System.Text.Encoding.UTF8.GetBytes(message);

            IDigest digest = new MD5Digest();
            digest.BlockUpdate(inputBytes, 0, inputBytes.Length);

            byte[] result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);

            return result;
        }

        /// <summary>
        /// Runs as the BeginGetResponse callback. EndGetResponse completes the request, and the
        /// response is disposed at once without reading its body. Any exception, including
        /// WebException for error status codes, is swallowed, so no result is reported.
        /// </summary>
        private void HandleTallyResponse(IAsyncResult asynchronousResult)
        {
            var request = (HttpWebRequest)asynchronousResult.AsyncState;

            try
            {
                using (var response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                {
                }
            }
            catch (Exception)
            {
                // Ignore this tally; nothing to do here, just continue
            }
        }

        #endregion //Tally calls

    }
}
