/*
 * Holds one mashup module: its configuration, the RSS or album items shown for it, and the flags
 * that drive its progress indicator. UpdateModuleViewModel lazily creates one
 * FeedModuleDataProvider and decides whether to force a fetch, load only when the collection is
 * empty, or do nothing. The provider's events then add items to the collection matching Type and
 * clear the parsing flags, and Updated is raised on the UI thread at the end. Settings go through
 * WriteConfig/ReadConfig and timestamps and items through Write/Read; ReadConfig must run before
 * Read, because Read uses Type to choose the target collection.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using ZenriTor.Mashup.Model;

namespace ZenriTor.Mashup.ViewModel
{
    public class ModuleViewModel : ModelBase, IBinarySerializable
    {
        #region Field

        /// <summary>
        /// Created on the first update and reused afterwards, so it keeps the useIsoStore value
        /// from that first call.
        /// </summary>
        private FeedModuleDataProvider _feedModuleDataProvider;
        private EventHandler _updatedLocalEvent;
        private RssItemObservableCollection _rssItems;
        private AlbumItemObservableCollection _albumItems;
        /// <summary>
        /// Backs IsStartingParsing, whose setter also notifies the progress visibility properties.
        /// </summary>
        private bool _isStartingParsing;

        #endregion

        #region Event
        public event EventHandler Updated
        {
            add { _updatedLocalEvent += value; }
            remove { _updatedLocalEvent -= value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Non-null string defaults keep BinaryWriter.Write(string) in WriteConfig from receiving
        /// null; PendingRefresh starts true so the first update forces a fetch.
        /// </summary>
        public ModuleViewModel()
        {
            Name = string.Empty;
            PrimaryKey = string.Empty;

            Url = string.Empty;
            Icon = string.Empty;
            Type = string.Empty;
            PendingRefresh = true;
        }
        #endregion

        #region Method

        public void UpdateModuleViewModel(bool useIsoStore)
        {
            UpdateModuleViewModel(useIsoStore, false);
        }

        /// <summary>
        /// IsParsing guards against overlapping runs; it is set here and cleared either below, when
        /// nothing needs loading, or by the ParsingCompleted handler.
        /// </summary>
        public void UpdateModuleViewModel(bool useIsoStore, bool forceUpdate)
        {
            if (!IsParsing)
            {
                IsParsing = true;
                IsStartingParsing = true;

                if (_feedModuleDataProvider == null)
                {
                    _feedModuleDataProvider = new FeedModuleDataProvider(this, useIsoStore);
                    _feedModuleDataProvider.ItemParsed += _feedModuleDataProvider_ItemParsed;
                    _feedModuleDataProvider.ParsingMinimallyCompleted += _feedModuleDataProvider_ParsingMinimallyCompleted;
                    _feedModuleDataProvider.ParsingCompleted += _feedModuleDataProvider_ParsingCompleted;
                }

                // A forced or pending refresh clears the current items first and asks the provider
                // for a network fetch, which uses the cache when offline; other types skip the
                // clear but still fetch.
                if (forceUpdate || PendingRefresh)
                {
                    if (Type == "rss")
                        RssItems.ClearData(false);
                    else if (Type == "album")
                        AlbumItems.Clear();
                    _feedModuleDataProvider.UpdateModuleViewModel(true);
                    PendingRefresh = false;
                }
                else
                {
                    // Without a refresh, the provider is used only when the collection is empty,
                    // which makes it prefer the cached raw file; a populated module, or one of
                    // another type, just resets its flags.
                    if ((Type == "rss" && RssItems.Count == 0) || (Type == "album" && AlbumItems.Count == 0))
                    {
                        _feedModuleDataProvider.UpdateModuleViewModel();
                    }
                    else
                    {
                        IsStartingParsing = false;
                        IsParsing = false;
                    }
                }
            }
        }

        private void _feedModuleDataProvider_ParsingCompleted(object sender, EventArgs a)
        {
            //OnUpdated is wrapped inside dispatcher begininvokes to avoid cross thread illegal operation in the future WP7Mango version
            IsParsing = false;
            // IsParsing is cleared on the parsing thread right away, so a new update can begin
            // before Updated reaches the UI.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                OnUpdated();
            });
        }

        protected void OnUpdated()
        {
            if (_updatedLocalEvent != null)
            {
                _updatedLocalEvent(this, null);
            }
        }

        private void _feedModuleDataProvider_ItemParsed(object sender, ItemParsedEventArgs a)
        {
            // RSS items go to AddData on the parsing thread with true as the second argument,
            // where Read passes false; album items are added on the UI thread through the
            // dispatcher.
            if (Type == "rss")
                RssItems.AddData(a.Item, true);
            else if (Type == "album")
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                          AlbumItems.Add(a.Item));
        }

        private void _feedModuleDataProvider_ParsingMinimallyCompleted(object sender, EventArgs e)
        {
            // Hides the progress indicator once the first item arrives or parsing ends with none.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                      IsStartingParsing = false);
        }


        #endregion

        #region Properties
        public RssItemObservableCollection RssItems
        {
            // Created on first access, so Read and the event handlers never see null.
            get { return _rssItems ?? (_rssItems = new RssItemObservableCollection()); }
            set { _rssItems = value; }
        }

        public AlbumItemObservableCollection AlbumItems
        {
            get { return _albumItems ?? (_albumItems = new AlbumItemObservableCollection()); }
            set { _albumItems = value; }
        }

        public bool Visible { get; set; }
        public bool IsParsing { get; set; }

        public Visibility ProgressVisibility
        {
            get { return IsStartingParsing ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ProgressInverseVisibility
        {
            get { return IsStartingParsing ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility ModuleVisibility
        {
            get { return Visible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ModuleInverseVisibility
        {
            get { return Visible ? Visibility.Collapsed : Visibility.Visible; }
        }

        public string Type { get; set; }

        /// <summary>
        /// Resource keys are built from Type; for example, Type "rss" gives "resrssListView".
        /// </summary>
        public string ListViewResource
        {
            get { return "res" + Type + "ListView"; }
        }

        public string ListBoxStyleResource
        {
            get { return "res" + Type + "ListBoxStyle"; }
        }

        public string DataTemplateResource
        {
            get { return "res" + Type + "DataTemplate"; }
        }

        public string ViewPanelTemplateResource
        {
            get { return "res" + Type + "ViewPanelTemplate"; }
        }

        /// <summary>
        /// For example, PrimaryKey "abc" gives "module_abc_raw.xml"; the provider caches the raw
        /// feed under this name, while parsed items go to IsoStoreParsedFileName.
        /// </summary>
        public string IsoStoreRawFileName
        {
            get { return "module_" + PrimaryKey + "_raw.xml"; }
        }

        public string IsoStoreParsedFileName
        {
            get { return "module_" + PrimaryKey + "_parsed.dat"; }
        }

        public string Name { get; set; }
        public string PrimaryKey { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
        public DateTime LastFetched { get; set; }
        public DateTime LastParsed { get; set; }
        public bool PendingRefresh { get; set; }
        public bool IsStartingParsing
        {
            get { return _isStartingParsing; }
            set
            {
                _isStartingParsing = value;

                RaisePropertyChanged("IsStartingParsing");
                RaisePropertyChanged("ProgressVisibility");
                RaisePropertyChanged("ProgressInverseVisibility");
            }
        }
        public bool IsFetching { get; set; }
        #endregion

        #region IBinarySerializable implementation

        /// <summary>
        /// Field order must match ReadConfig: Name, PrimaryKey, Url, Icon, Type.
        /// </summary>
        public void WriteConfig(BinaryWriter writer)
        {
            writer.Write(Name);
            writer.WriteString(PrimaryKey);
            writer.Write(Url);
            writer.Write(Icon);
            writer.Write(Type);
        }

        public void ReadConfig(BinaryReader reader)
        {
            Name = reader.ReadString();
            PrimaryKey = reader.ReadString();
            Url = reader.ReadString();
            Icon = reader.ReadString();
            Type = reader.ReadString();
        }

        /// <summary>
        /// Type must already be set by ReadConfig; each stored item is read and added to the
        /// collection for that Type.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            LastFetched = reader.ReadDateTime();
            LastParsed = reader.ReadDateTime();

            int numItemsInIsoStore = reader.ReadInt32();
            for (int i = 0; i < numItemsInIsoStore; i++)
                if (Type == "rss")
                    RssItems.AddData(reader.ReadGeneric<ItemViewModel>(), false);
                else if (Type == "album")
                    AlbumItems.Add(reader.ReadGeneric<ItemViewModel>());
        }

        /// <summary>
        /// The layout is two dates, a count, then the items, and must match Read. For a Type other
        /// than "rss" or "album", the count is 0 and no items follow.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(LastFetched);
            writer.Write(LastParsed);

            System.Collections.Generic.ICollection<ItemViewModel> itemsToStore = new ItemViewModel[0];
            if (Type == "rss")
            {
                itemsToStore = RssItems;
            }
            else if (Type == "album")
            {
                itemsToStore = AlbumItems;
            }

            // The count comes before the items so Read knows how many to load.
            writer.Write(itemsToStore.Count);
            foreach (ItemViewModel item in itemsToStore)
            {
                writer.Write(item);
            }
        }

        #endregion

        public void WriteItemsToIsoStore()
        {
            WriteItemsToIsoStore(this);
        }

        /// <summary>
        /// FileMode.Create replaces any earlier parsed file, so the file holds only the current
        /// items.
        /// </summary>
        public static void WriteItemsToIsoStore(ModuleViewModel moduleViewModel)
        {
            //write it to isoStore
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream isoStreamParsed = isolatedStorageFile.OpenFile(moduleViewModel.IsoStoreParsedFileName, FileMode.Create, FileAccess.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter(isoStreamParsed))
                    {
                        moduleViewModel.Write(writer);
                    }
                }
            }
        }
    }
}
