/*
 * Fetches a module's feed over HTTP or reloads a cached raw copy from isolated storage, parses RSS
 * 0.91/1.0/2.0 or Atom XML into ItemViewModel objects, and reports progress through three events.
 * UpdateModuleViewModel picks the source. A web request completes in ReadCallback, which either
 * parses the response stream directly or saves it as the module's raw file and then parses that
 * file. Cached loads run ParseFeed on a background thread. ParseFeed walks the document, hands
 * each item or entry subtree to ParseItem, then fills thumbnails from the items' HTML. ItemParsed
 * fires per parsed item, ParsingMinimallyCompleted fires after the first item or when none were
 * found, and ParsingCompleted fires at the end; this class never marshals them to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml;
using HtmlAgilityPack;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Mashup
{
    public class FeedModuleDataProvider
    {
        #region Fields

        public delegate void ItemParsedEventHandler(object sender, ItemParsedEventArgs a);

        /// <summary>
        /// Backing delegates for the events below; the On* methods invoke them directly.
        /// </summary>
        private EventHandler _parsingMinimallyCompletedEvent;
        private EventHandler _parsingCompletedEvent;
        private ItemParsedEventHandler _itemParsedEvent;

        public event EventHandler ParsingMinimallyCompleted
        {
            add { _parsingMinimallyCompletedEvent += value; }
            remove { _parsingMinimallyCompletedEvent -= value; }
        }

        public event EventHandler ParsingCompleted
        {
            add { _parsingCompletedEvent += value; }
            remove { _parsingCompletedEvent -= value; }
        }

        public event ItemParsedEventHandler ItemParsed
        {
            add { _itemParsedEvent += value; }
            remove { _itemParsedEvent -= value; }
        }

        #endregion

        #region Constructor

        public FeedModuleDataProvider(ModuleViewModel module, bool useIsoStore, int numItemsInModel)
            : this(module, useIsoStore)
        {
        }

        /// <summary>
        /// Checks once, at construction, whether a raw copy of this module's feed is already
        /// cached; after that _fileExists only changes when ReadCallback writes the file.
        /// </summary>
        public FeedModuleDataProvider(ModuleViewModel module, bool useIsoStore)
        {
            _module = module;
            _useIsoStore = useIsoStore;

            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorageFile.FileExists(_module.IsoStoreRawFileName))
                    _fileExists = true;
            }
        }

        #endregion

        #region Method

        public void UpdateModuleViewModel()
        {
            UpdateModuleViewModel(false);
        }

        /// <summary>
        /// Chooses the source. A forced refresh with a network goes to the web. Otherwise an
        /// existing cached file is parsed, with a throttled popup when a forced refresh found no
        /// network. With no cache, the web is tried even without a network.
        /// </summary>
        public void UpdateModuleViewModel(bool forceRefresh)
        {
            if (forceRefresh && NetworkInterface.GetIsNetworkAvailable())
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_module.Url));
                // The request is passed as its own async state so ReadCallback can call
                // EndGetResponse on it.
                webRequest.BeginGetResponse(ReadCallback, webRequest);
            }
            else if (_fileExists)
            {
                if (!NetworkInterface.GetIsNetworkAvailable() && forceRefresh)
                    ReportConnectivityError();

                LoadFromFileAsync();
            }
            else
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_module.Url));
                webRequest.BeginGetResponse(ReadCallback, webRequest);
            }
        }

        /// <summary>
        /// Parses the cached raw file on a background thread, which does not keep the process
        /// alive; every event ParseFeed raises then comes from that thread.
        /// </summary>
        private void LoadFromFileAsync()
        {
            ThreadStart threadStart = ParseFeed;
            Thread parsingThread = new Thread(threadStart) { IsBackground = true };
            parsingThread.Start();
        }

        /// <summary>
        /// Raised with null EventArgs, so handlers must not read the argument.
        /// </summary>
        protected virtual void OnParsingMinimallyCompleted()
        {
            if (_parsingMinimallyCompletedEvent != null)
            {
                _parsingMinimallyCompletedEvent(this, null);
            }
        }

        protected virtual void OnParsingCompleted()
        {
            if (_parsingCompletedEvent != null)
            {
                _parsingCompletedEvent(this, null);
            }
        }

        protected virtual void OnItemParsed(ItemViewModel item)
        {
            // Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
            // the check and the call.
            ItemParsedEventHandler handler = _itemParsedEvent;
            if (handler != null) handler(this, new ItemParsedEventArgs(item));
        }

        /// <summary>
        /// Runs on the web callback thread. It parses the response, or caches it and parses the
        /// cache, and then clears the popup throttle. On failure it ends the listeners' progress
        /// state and, for web errors, shows the throttled popup and falls back to the cached copy.
        /// </summary>
        private void ReadCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

            try
            {
                // Without isolated storage the response is parsed straight from the network stream
                // and nothing is cached.
                if (!_useIsoStore)
                {
                    using (HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult))
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            ParseFeed(responseStream);
                        }
                    }
                }
                else
                {
                    using (HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult))
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            // The whole body is read into one string and written to the raw file;
                            // FileMode.Create replaces any older copy with this download.
                            using (StreamReader streamReader = new StreamReader(responseStream))
                            {
                                //write a copy of the file to isoStore
                                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                                {
                                    using (IsolatedStorageFileStream isoStreamRaw = isolatedStorageFile.OpenFile(_module.IsoStoreRawFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                    {
                                        using (StreamWriter writer = new StreamWriter(isoStreamRaw))
                                        {
                                            if (isoStreamRaw.CanWrite)
                                            {
                                                writer.Write(streamReader.ReadToEnd());
                                                // Marks the cache usable, so later non-forced
                                                // updates and web-failure fallbacks can read it.
                                                _fileExists = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Parses from the saved file because ReadToEnd has consumed the response
                    // stream; the parsed items therefore match what was cached.
                    ParseFeed();
                }

                // A successful fetch clears the throttle, so the next connectivity failure shows
                // its popup at once.
                LastDisconnectExceptionTime = default(DateTime);
            }
            catch (Exception e)
            {
                // Both completion events fire first, so listeners leave their progress and parsing
                // state even when nothing was parsed.
                OnParsingMinimallyCompleted();
                OnParsingCompleted();

                if (e is WebException)
                {
                    ReportConnectivityError();
                    // Falls back to the cached copy, which raises the completion events a second
                    // time when it finishes.
                    if (_fileExists)
                        LoadFromFileAsync();
                }
                else
                {
                    //throw unexpected exception
                    throw e;
                }
            }
        }

        /// <summary>
        /// Shows the popup only if none has been shown since the last successful fetch, or if more
        /// than ConnectivityPopupOncePerInterval minutes have passed. For example, a failure 5
        /// minutes after the last popup is silent, and one 11 minutes after it shows. Because the
        /// timestamp is static, the throttle spans all modules.
        /// </summary>
        private void ReportConnectivityError()
        {
            //Show error messages at most once per 10 minutes
            if (LastDisconnectExceptionTime == default(DateTime)
                || (DateTime.Now - LastDisconnectExceptionTime).TotalMinutes > ConnectivityPopupOncePerInterval)
            {
                LastDisconnectExceptionTime = DateTime.Now;
                // Marshalled to the UI thread because this is called from web callbacks and worker
                // threads.
                Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show(ConnectivityErrorMsg));
            }
        }

        /// <summary>
        /// Precondition: the raw file exists, since FileMode.Open throws otherwise; callers reach
        /// here only after writing it or when _fileExists is set. FileShare.ReadWrite lets another
        /// handle open the file for writing while it is read.
        /// </summary>
        private void ParseFeed()
        {
            //Load items into isostore only
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream rawFileStream = isolatedStorageFile.OpenFile(_module.IsoStoreRawFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    ParseFeed(rawFileStream);
                }
            }
        }

        //see http://msdn.microsoft.com/en-us/library/bb387013.aspx why we use this instead of SyndicationFeed API
        internal List<ItemViewModel> ParseFeed(Stream readStream)
        {
            // A null stream throws before any state is reset or any event is raised.
            if (readStream == null)
            {
                throw new ArgumentNullException();
            }

            // Resets the per-document counter that ParseItem increments and that decides when
            // ParsingMinimallyCompleted fires.
            _parsedItemsCount = 0;
            List<ItemViewModel> items = new List<ItemViewModel>();
            using (XmlReader reader = XmlReader.Create(readStream))
            {
                // Malformed XML ends the scan at the error. The items collected so far are kept,
                // and the rest of the method still runs, including the completion events.
                try
                {
                    // The outer loop only looks for the root element; once rss, RDF or feed is
                    // found the inner loop consumes the rest of the document, so content under any
                    // other root yields no items.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            //RSS 0.91, 2.0 (rss), RSS 1.0 (RDF), Atom 1.0 (feed)
                            if (reader.LocalName == "rss" || reader.LocalName == "RDF" || reader.LocalName == "feed")
                            {
                                // Matches channel, item and entry at any depth. Disposing a
                                // subtree reader leaves this reader on that subtree's end element,
                                // so items already parsed through ParseChannel are not visited
                                // again here. RSS 1.0 items, which sit beside the channel, and
                                // Atom entries under feed are caught by the branches below.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        //RSS 0.91, 2.0
                                        if (reader.LocalName == "channel")
                                        {
                                            using (XmlReader subReader = reader.ReadSubtree())
                                            {
                                                subReader.Read(); // Skip the channel element (we already know it's a channel)
                                                List<ItemViewModel> channelItems = ParseChannel(subReader);
                                                items.AddRange(channelItems);
                                            }
                                        }
                                        //RSS 0.91, 2.0, RSS 1.0
                                        else if (reader.LocalName == "item")
                                        {
                                            using (XmlReader subReader = reader.ReadSubtree())
                                            {
                                                subReader.Read(); // Skip the item element (we already know it's a item)
                                                ItemViewModel item = ParseItem(subReader);
                                                items.Add(item);
                                            }
                                        }
                                        //Atom 1.0
                                        else if (reader.LocalName == "entry")
                                        {
                                            using (XmlReader subReader = reader.ReadSubtree())
                                            {
                                                subReader.Read(); // Skip the item element (we already know it's a item)
                                                ItemViewModel item = ParseItem(subReader);
                                                items.Add(item);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (XmlException) { }
            }

            //update items with content, image, ect.
            foreach (ItemViewModel item in items)
            {
                // Thumbnail filling runs after every ItemParsed event has already fired, so it
                // changes items that listeners already hold.
                UpdateParsedItem(item);
            }

            _module.LastParsed = DateTime.Now;

            // With no items, ParseItem never raised the minimal event, so it is raised here to let
            // listeners leave their starting state.
            if (_parsedItemsCount == 0)
                OnParsingMinimallyCompleted();

            OnParsingCompleted();

            // Callers in this class ignore the list; items reach listeners through ItemParsed.
            return items;
        }

        //see http://msdn.microsoft.com/en-us/library/bb387034.aspx
        private List<ItemViewModel> ParseChannel(XmlReader reader)
        {
            // Only item and entry elements inside the channel subtree are parsed; the channel's
            // own title, link and other metadata are passed over. Malformed XML stops the scan and
            // returns the items found so far.
            List<ItemViewModel> items = new List<ItemViewModel>();
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        //RSS 0.91, 2.0, RSS 1.0
                        if (reader.LocalName == "item")
                        {
                            using (XmlReader subReader = reader.ReadSubtree())
                            {
                                subReader.Read(); // Skip the item element (we already know it's an item)
                                ItemViewModel item = ParseItem(subReader);
                                items.Add(item);
                            }
                        }
                        // Atom 1.0
                        else if (reader.LocalName == "entry")
                        {
                            using (XmlReader subReader = reader.ReadSubtree())
                            {
                                subReader.Read(); // Skip the entry element (we already know it's an entry)
                                ItemViewModel item = ParseItem(subReader);
                                items.Add(item);
                            }
                        }
                    }
                }
            }
            catch (XmlException) { }

            return items;
        }

        //see http://msdn.microsoft.com/en-us/library/bb387001.aspx
        private ItemViewModel ParseItem(XmlReader reader)
        {
            // Reads every element in one item or entry subtree and maps it onto a new
            // ItemViewModel. Repeated fields such as Title, Guid and the dates take the last
            // value, while Author and ThumbnailImageUrl keep the first. After the loop it fills
            // gaps, decodes entities, raises ItemParsed and counts the item.
            ItemViewModel value = new ItemViewModel();

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        //RSS 0.91, 2.0, RSS 1.0, Atom 1.0
                        if (reader.LocalName == "title"
                            && reader.NamespaceURI != "http://search.yahoo.com/mrss/")
                        {
                            // Titles in the namespace tested above are skipped, so they cannot
                            // replace the item title; markup is stripped here and entities are
                            // decoded after the loop.
                            string rawTitle = ReadNodeText(reader);
                            value.Title = _htmlRegEx.Replace(rawTitle, "").Trim();
                        }
                        //RSS 2.0, RSS 1.0, Atom 1.0
                        else if (reader.LocalName == "link")
                        {
                            // The first link with an href attribute sets Link; later links leave
                            // it alone.
                            if (string.IsNullOrEmpty(value.Link) && reader.HasAttributes)
                            {
                                //Atom{entry{link@href}}	
                                bool halt = false;
                                while (!halt && reader.MoveToNextAttribute())
                                {
                                    if (reader.LocalName == "href")
                                    {
                                        //which value do we take if there are more than 1, eg.RSSToday)
                                        value.Link = reader.Value;
                                        halt = true;
                                    }
                                }
                            }

                            if (string.IsNullOrEmpty(value.Link))
                            {
                                // For RSS the URL is the element text; ReadNodeText moves back
                                // from any attribute to the element before reading.
                                value.Link = ReadNodeText(reader);
                            }

                            // Rescans href from the element start; an href starting with the
                            // prefix below becomes Enclosure, replacing any value taken from an
                            // earlier link or enclosure.
                            if (reader.HasAttributes)
                            {
                                //Atom{entry{link@href}}							
                                reader.MoveToElement();
                                bool halt = false;
                                while (!halt && reader.MoveToNextAttribute())
                                {
                                    if (reader.LocalName == "href")
                                    {
                                        // {RSS{item{link@href}}}
                                        // <link>the here is wrong</link>
                                        // <link href="the link is here" />
                                        if (reader.Value.StartsWith("http://www.youtube.com/watch?"))
                                            value.Enclosure = reader.Value;
                                        halt = true;
                                    }
                                }
                            }
                        }
                        //RSS 0.91, 2.0
                        else if (reader.LocalName == "enclosure")
                        {
                            if (reader.HasAttributes)
                            {
                                // {RSS{item{enclosure@url}}}
                                bool halt = false;
                                while (!halt && reader.MoveToNextAttribute())
                                {
                                    if (reader.LocalName == "url")
                                    {
                                        // A later enclosure element or a matching link overwrites
                                        // this value.
                                        value.Enclosure = reader.Value;
                                        halt = true;
                                    }
                                }
                            }
                        }
                        //RSS 2.0, Atom 1.0
                        else if (reader.LocalName == "guid")
                        {
                            // Defaults to true. Only an isPermaLink value that compares equal to
                            // "false" clears it; the compare is case-sensitive, so "False" leaves
                            // it true.
                            bool isPermaLink = true;
                            if (reader.HasAttributes)
                            {
                                // {RSS{item{guid@isPermaLink}}}
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.LocalName == "isPermaLink")
                                    {
                                        isPermaLink = string.Compare(reader.Value, "false") != 0;
                                        break;
                                    }
                                }
                            }
                            // ReadNodeText returns to the element before reading, so the attribute
                            // scan above does not disturb it.
                            value.Guid = ReadNodeText(reader);
                            value.IsGuidPermaLink = isPermaLink;
                        }
                        //RSS 1.0, Atom 1.0
                        else if (reader.LocalName == "summary")
                        {
                            string rawSummary = ReadNodeText(reader);
                            // An explicit summary always replaces one derived from description,
                            // whatever their order.
                            value.Summary = _htmlRegEx.Replace(rawSummary, "").Trim();
                        }
                        //RSS 2.0
                        else if (reader.LocalName == "description")
                        {
                            //this could contain "<p> blah </p>"
                            string description = ReadNodeText(reader);

                            if (string.IsNullOrEmpty(value.Summary))
                            {
                                // Tags become spaces so words in adjacent blocks stay apart, then
                                // two passes of halving double spaces collapse runs of up to four.
                                // For example, "<p>a</p><p>b</p>" gives " a  b ", which becomes "a
                                // b" after the replaces and Trim.
                                StringBuilder sb = new StringBuilder(_htmlRegEx.Replace(description, " "));
                                value.Summary = sb.Replace("  ", " ").Replace("  ", " ").ToString().Trim();
                            }

                            if (string.IsNullOrEmpty(value.Content))
                            {
                                // Keeps the raw HTML, which UpdateParsedItem later searches for an
                                // image.
                                value.Content = description;
                            }
                        }
                        //RSS 2.0, RSS 1.0 
                        else if ((reader.LocalName == "content"
                            && reader.NamespaceURI != "http://search.yahoo.com/mrss/")
                            || (reader.LocalName == "encoded"
                            && reader.NamespaceURI == "http://purl.org/rss/1.0/modules/content/"))
                        {
                            // Always overwrites Content, so these elements win over description
                            // whatever their order.
                            value.Content = ReadNodeText(reader);
                        }
                        //RSS 2.0
                        else if (reader.LocalName == "pubDate")
                        {
                            // pubDate, published and date all write DatePublished, so the last one
                            // that parses wins. DateTime.Parse uses the current culture; text it
                            // rejects throws FormatException, which is swallowed and leaves any
                            // earlier value.
                            try
                            {
                                string dateString = ReadNodeText(reader);
                                value.DatePublished = DateTime.Parse(dateString);
                            }
                            catch (FormatException) { };
                        }
                        //Atom 1.0
                        else if (reader.LocalName == "published")
                        {
                            try
                            {
                                string dateString = ReadNodeText(reader);
                                value.DatePublished = DateTime.Parse(dateString);
                            }
                            catch (FormatException) { };
                        }
                        //Atom 1.0
                        else if (reader.LocalName == "updated")
                        {
                            try
                            {
                                string dateString = ReadNodeText(reader);
                                // Only DateUpdated is set here; DatePublished is copied from it
                                // after the loop when missing.
                                value.DateUpdated = DateTime.Parse(dateString);
                            }
                            catch (FormatException) { };
                        }
                        //RSS 0.91, RSS 1.0
                        else if (reader.LocalName == "date")
                        {
                            try
                            {
                                string dateString = ReadNodeText(reader);
                                value.DatePublished = DateTime.Parse(dateString);
                            }
                            catch (FormatException) { };
                        }
                        //RSS 2.0
                        else if (reader.LocalName == "author")
                        {
                            // Author keeps the first value from either author or creator.
                            if (string.IsNullOrEmpty(value.Author))
                            {
                                value.Author = ReadNodeText(reader);
                            }
                        }
                        //RSS 1.0
                        else if (reader.LocalName == "creator")
                        {
                            if (string.IsNullOrEmpty(value.Author))
                            {
                                value.Author = ReadNodeText(reader);
                            }
                        }
                        //RSS 0.91, 1.0
                        else if (reader.LocalName == "thumbnail"
                            && string.IsNullOrEmpty(value.ThumbnailImageUrl)
                            && reader.HasAttributes)
                        {
                            //http://search.yahoo.com/mrss/{item{thumbnail@url}} or http://search.yahoo.com/mrss/{item{content{thumbnail@url}}}
                            bool halt = false;
                            // Only the first thumbnail with a url attribute is taken; once it is
                            // set, the condition above skips later thumbnails, including nested
                            // ones.
                            while (!halt && reader.MoveToNextAttribute())
                            {
                                if (reader.LocalName == "url")
                                {
                                    value.ThumbnailImageUrl = reader.Value;
                                    halt = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (XmlException) { }

            //use basic html if summary is empty
            if (string.IsNullOrEmpty(value.Summary) && !string.IsNullOrEmpty(value.Content))
            {
                // Builds a fallback summary from Content with tags removed and cut to 255
                // characters; for example, 300 characters of text keep the first 255.
                string rawText = _htmlRegEx.Replace(value.Content, "").Trim();
                if (rawText.Length > 255)
                    value.Summary = rawText.Substring(0, 255);
                else
                    value.Summary = rawText;
            }

            // Each date fills from the other, so an item with only an updated date gets it as
            // published too; if both equal DateTime.MinValue, they stay so.
            if (value.DateUpdated == DateTime.MinValue)
                value.DateUpdated = value.DatePublished;

            if (value.DatePublished == DateTime.MinValue)
                value.DatePublished = value.DateUpdated;

            // Decoding runs after tags are stripped, so encoded text such as "&lt;b&gt;" shows as
            // literal text and is never removed as a tag.
            if (!string.IsNullOrEmpty(value.Summary))
                value.Summary = System.Net.HttpUtility.HtmlDecode(value.Summary);

            if (!string.IsNullOrEmpty(value.Title))
                value.Title = System.Net.HttpUtility.HtmlDecode(value.Title);

            // Set now for the first display; UpdateParsedItem recomputes it after looking for a
            // thumbnail in Content.
            value.ThumbnailImageVisibility = (string.IsNullOrEmpty(value.ThumbnailImageUrl)) ? Visibility.Collapsed : Visibility.Visible;

            //raise event
            OnItemParsed(value);
            // Counted after the event, so the minimal event follows the first item's ItemParsed.
            _parsedItemsCount++;

            //the first time we have at least 1 item, we can safely say it's minimally completed ie. we have enough to display the RssDataTemplate
            if (_parsedItemsCount == 1)
                OnParsingMinimallyCompleted();

            return value;
        }

        private void UpdateParsedItem(ItemViewModel item)
        {
            if (!string.IsNullOrEmpty(item.Content))
            {
                // HtmlAgilityPack accepts HTML fragments, so description or encoded HTML can be
                // searched for the first img with a src; that src becomes the thumbnail only when
                // the feed gave none.
                HtmlDocument htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(item.Content);

                if (string.IsNullOrEmpty(item.ThumbnailImageUrl))
                {
                    foreach (HtmlNode node
                        in htmlDocument.DocumentNode.Descendants("img"))
                    {
                        if (node.Attributes.Contains("src"))
                        {
                            item.ThumbnailImageUrl = node.Attributes["src"].Value;
                            break;
                        }
                    }
                }

                htmlDocument = null;
            }

            item.ThumbnailImageVisibility = (string.IsNullOrEmpty(item.ThumbnailImageUrl)) ? Visibility.Collapsed : Visibility.Visible;
        }


        /// <summary>
        /// Returns the concatenated text, CDATA and whitespace that begin an element's content and
        /// stops at the first other node; for example, "a&lt;b&gt;x&lt;/b&gt;c" yields "a". The
        /// reader is left on the node that stopped it, and the caller's next Read continues from
        /// there.
        /// </summary>
        private string ReadNodeText(XmlReader reader)
        {
            // Ensure valid state
            if (reader.ReadState != ReadState.Interactive)
            {
                // Returns empty when the reader is not mid-document, for example at end of input
                // or after an error.
                return string.Empty;
            }

            // Move past attributes etc.
            reader.MoveToElement();

            // Current node is the one with the value (or it's empty)
            if (reader.NodeType == XmlNodeType.Element)
            {
                // Empty node
                if (reader.IsEmptyElement)
                {
                    return string.Empty;
                }
                // Advance to content
                if (!reader.Read())
                {
                    // Read returning false here means nothing follows an open, non-empty element.
                    throw new InvalidOperationException();
                }
                // Return empty content
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return string.Empty;
                }
            }

            // Concat content
            string value = string.Empty;
            while (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.SignificantWhitespace || reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.CDATA)
            {
                value += reader.Value;
                if (!reader.Read())
                {
                    return value;
                }
            }

            // no need move past the end
            return value;
        }


        #endregion

        #region Property
        /// <summary>
        /// Matches from any '&lt;' to the next '&gt;'; for example, "&lt;p
        /// class='x'&gt;Hi&lt;/p&gt;" becomes "Hi". ParseItem uses it for titles, summaries and
        /// description text.
        /// </summary>
        internal static readonly Regex _htmlRegEx = new Regex("<[^>]*>");

        private ModuleViewModel _module;

        /// <summary>
        /// When false, responses are parsed straight from the network and no raw file is written.
        /// </summary>
        private bool _useIsoStore;

        /// <summary>
        /// Number of items parsed in the current document; ParseFeed(Stream) resets it.
        /// </summary>
        private int _parsedItemsCount;

        /// <summary>
        /// True once the raw file is known to exist. It chooses between the cache and the network
        /// in UpdateModuleViewModel and enables the fallback after a WebException.
        /// </summary>
        private bool _fileExists;

        // only show the connectivity issues once per 10 minutes
        private const int ConnectivityPopupOncePerInterval = 10;

        // when an http request fail due to loss of connectivity, this will be triggered
        private const string ConnectivityErrorMsg = "Oh no! You've lost connectivity. Don't worry, we'll display the last saved item until you get your connection back!";
        /// <summary>
        /// Time the last connectivity popup was shown; default(DateTime) means none since the last
        /// successful fetch. Because it is static and public, all providers share it.
        /// </summary>
        public static DateTime LastDisconnectExceptionTime;

        #endregion

    }

}
