/*
 * Exercises feed module updates against a local FeedServer. Each test builds ModuleViewModel
 * instances through NewModule, runs UpdateModuleViewModel through UpdateAndWait and checks the
 * items that Items reads back. NewModule records every primary key so Dispose can delete each
 * module's raw and parsed isolated-storage files. The static
 * FeedModuleDataProvider.LastDisconnectExceptionTime is reset in the constructor and in Dispose,
 * because the connectivity warning counted by CountWarnings depends on it and would otherwise
 * carry over between tests. Offline tests stop the server or write a raw copy by hand, then count
 * warning lines captured from Console.Out, where MessageBox.Show writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using Xunit;
using ZenriTor.Mashup;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Tests
{
    public class ModuleUpdateTests : IDisposable
    {
        /// <summary>
        /// CountWarnings counts how often this exact text appears in the captured console output,
        /// so the counts are only right if it matches the shown message character for character.
        /// </summary>
        private const string ConnectivityWarning = "Oh no! You've lost connectivity.";

        /// <summary>
        /// xUnit builds a new instance for each test, so this server and its Requests list belong
        /// to the current test only.
        /// </summary>
        private readonly FeedServer _server = new FeedServer();
        /// <summary>
        /// Keys handed out by NewModule, including repeats of the same key, so that Dispose removes
        /// every module's saved files.
        /// </summary>
        private readonly List<string> _primaryKeys = new List<string>();

        public ModuleUpdateTests()
        {
            // Clears the time of the last warning, so a warning raised by an earlier test cannot
            // suppress this test's warning within the ten-minute window.
            FeedModuleDataProvider.LastDisconnectExceptionTime = default(DateTime);
        }

        public void Dispose()
        {
            _server.Dispose();
            // Reset again so the test that follows, in this class or another, starts with no
            // recorded warning.
            FeedModuleDataProvider.LastDisconnectExceptionTime = default(DateTime);
            foreach (string primaryKey in _primaryKeys)
            {
                // A throwaway module carrying only the key gives the same file names as the tested
                // module, since the first test expects module_test_rss2_raw.xml for key test_rss2.
                ModuleViewModel module = new ModuleViewModel { PrimaryKey = primaryKey };
                FeedServer.DeleteFromIsoStore(module.IsoStoreRawFileName, module.IsoStoreParsedFileName);
            }
        }

        private ModuleViewModel NewModule(string type, string primaryKey, string feed)
        {
            // Recorded before the module is used, so cleanup still happens if an assertion fails
            // later.
            _primaryKeys.Add(primaryKey);
            // Url points at the feed file under the server's base address, and Name repeats the
            // feed file name.
            return new ModuleViewModel { Type = type, PrimaryKey = primaryKey, Name = feed, Url = _server.BaseUrl + "/" + feed };
        }

        private static List<ItemViewModel> Items(ModuleViewModel module)
        {
            // Album modules are read from AlbumItems and every other type from RssItems; ToList
            // takes a snapshot, so later updates do not change a list already returned.
            return module.Type == "album" ? module.AlbumItems.ToList() : module.RssItems.Select(i => i).ToList();
        }

        /// <summary>
        /// Runs one update and waits until Updated has come with items, or a few seconds after the
        /// last Updated without any.
        /// </summary>
        private static void UpdateAndWait(ModuleViewModel module, bool forceUpdate)
        {
            // Starts at zero, so Wait succeeds only after the Updated handler releases it; each
            // raise adds one count.
            SemaphoreSlim updated = new SemaphoreSlim(0);
            EventHandler handler = (s, e) => updated.Release();
            module.Updated += handler;
            // forceUpdate is passed through unchanged; the first test shows that without it
            // existing items are kept and nothing is fetched.
            module.UpdateModuleViewModel(true, forceUpdate);
            // Fails the test if not even one Updated arrives within ten seconds.
            Assert.True(updated.Wait(TimeSpan.FromSeconds(10)), "Updated was not raised");
            // Updated can arrive while the list is still empty, so the loop keeps waiting while no
            // items are present. It stops as soon as items appear or once two seconds pass with no
            // further event.
            while (Items(module).Count == 0 && updated.Wait(TimeSpan.FromSeconds(2)))
            {
            }
            // Detached so that later updates in the same test release no semaphore that nobody
            // waits on.
            module.Updated -= handler;
        }

        private static int CountWarnings(Action action)
        {
            // The original writer is kept so it can be restored even if the action throws;
            // otherwise later output would go into a discarded StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            // Split yields one piece more than the number of matches: output holding the warning
            // once gives 2 pieces, 2 - 1 = 1, and output with no warning gives 1 piece, 0.
            return output.ToString().Split(ConnectivityWarning).Length - 1;
        }

        [Fact]
        public void UpdateDownloadsKeepsTheRawCopyAndParsesTheItems()
        {
            // Key test_rss2 is expected to leave its raw download in isolated storage as
            // module_test_rss2_raw.xml.
            ModuleViewModel module = NewModule("rss", "test_rss2", "rss2.xml");

            UpdateAndWait(module, false);

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(iso.FileExists("module_test_rss2_raw.xml"));
            }
            List<ItemViewModel> items = Items(module);
            Assert.Equal(2, items.Count);
            ItemViewModel first = items[0];
            Assert.Equal("Caf\u00e9 opens", first.Title);
            // LinkOrGuid gives the link here, while Guid keeps the separate guid value, which is
            // not a permalink.
            Assert.Equal("http://localhost:8000/news/1", first.LinkOrGuid);
            Assert.Equal("news-1", first.Guid);
            Assert.False(first.IsGuidPermaLink);
            Assert.Equal("A new caf\u00e9 opens today.", first.Summary);
            // Content keeps the HTML entity, whereas Summary above has it decoded to plain text.
            Assert.StartsWith("<p>A new caf&eacute; opens today.</p>", first.Content);
            Assert.Equal("editor@localhost", first.Author);
            Assert.Equal(new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Utc), first.DatePublished.ToUniversalTime());
            // An item with only a publish date gets the same value as its update date.
            Assert.Equal(first.DatePublished, first.DateUpdated);
            Assert.Equal("http://localhost:8000/img/cafe.jpg", first.ThumbnailImageUrl);
            Assert.True(first.IsThumbnailImageVisible);
            ItemViewModel second = items[1];
            Assert.Equal("http://localhost:8000/news/2", second.LinkOrGuid);
            // The second item carries no image, so its thumbnail is hidden.
            Assert.False(second.IsThumbnailImageVisible);
            Assert.False(module.IsParsing);

            // Without force the items stay and nothing is fetched; a forced refresh reloads them.
            module.UpdateModuleViewModel(true);
            // Checked right after the call without waiting, so no parse may have started and the
            // server must still count only the first request.
            Assert.False(module.IsParsing);
            Assert.Single(_server.Requests);
            // The same instance shows that the item list was not rebuilt.
            Assert.Same(first, Items(module)[0]);

            // A forced update fetches again: a second request is made and new item objects arrive
            // with the same count.
            UpdateAndWait(module, true);
            Assert.Equal(2, _server.Requests.Count);
            Assert.Equal(2, Items(module).Count);
            Assert.NotSame(first, Items(module)[0]);
        }

        [Fact]
        public void UpdateParsesRss1AtomAndAlbumFeeds()
        {
            // Each of the three formats gets its own key so their saved files do not overwrite one
            // another.
            ModuleViewModel rss1 = NewModule("rss", "test_rss1", "rss1.xml");
            ModuleViewModel atom = NewModule("rss", "test_atom", "atom.xml");
            ModuleViewModel album = NewModule("album", "test_album", "album.xml");

            UpdateAndWait(rss1, false);
            UpdateAndWait(atom, false);
            UpdateAndWait(album, false);

            ItemViewModel note = Assert.Single(Items(rss1));
            Assert.Equal(new[] { "First note", "http://localhost:8000/notes/1", "The first note.", "Ann" }, new[] { note.Title, note.Link, note.Summary, note.Author });
            Assert.Equal(new DateTime(2026, 12, 10, 10, 0, 0, DateTimeKind.Utc), note.DatePublished.ToUniversalTime());

            Assert.Equal(2, Items(atom).Count);
            ItemViewModel entry = Items(atom)[0];
            // For Atom, Content holds the HTML body, and the expected thumbnail is the same URL as
            // the img inside it.
            Assert.Equal(new[] { "Release day", "http://localhost:8000/log/1", "Release notes", "<p>All notes.</p><img src=\"http://localhost:8000/img/release.png\"/>", "http://localhost:8000/img/release.png" },
                new[] { entry.Title, entry.Link, entry.Summary, entry.Content, entry.ThumbnailImageUrl });
            Assert.Equal(new DateTime(2026, 12, 11, 11, 0, 0, DateTimeKind.Utc), entry.DatePublished.ToUniversalTime());
            Assert.Equal(new DateTime(2026, 12, 12, 12, 0, 0, DateTimeKind.Utc), entry.DateUpdated.ToUniversalTime());
            // Only the second Atom entry carries an enclosure, a video link; the first has none.
            Assert.Null(entry.Enclosure);
            Assert.Equal("http://www.youtube.com/watch?v=local", Items(atom)[1].Enclosure);

            List<ItemViewModel> photos = Items(album);
            // The RSS module leaves AlbumItems empty.
            Assert.Empty(rss1.AlbumItems);
            // For album items Enclosure holds the full photo URL and the thumbnail a smaller
            // variant; the second photo has no thumbnail, so it is hidden.
            Assert.Equal(new[] { "http://localhost:8000/photos/1.jpg", "http://localhost:8000/photos/2.jpg" }, photos.Select(p => p.Enclosure));
            Assert.Equal("http://localhost:8000/photos/1_small.jpg", photos[0].ThumbnailImageUrl);
            Assert.False(photos[1].IsThumbnailImageVisible);
        }

        [Fact]
        public void UnreachableServerWarnsOnceAndShowsTheSavedCopy()
        {
            // The first update, while the server still runs, saves a raw copy under key
            // test_offline; stopping the server then makes later downloads fail.
            UpdateAndWait(NewModule("rss", "test_offline", "rss2.xml"), false);
            _server.Dispose();

            // A fresh module with the same key has no items in memory, so the titles checked below
            // can only come from the saved copy.
            ModuleViewModel offline = NewModule("rss", "test_offline", "rss2.xml");
            int warnings = CountWarnings(() => UpdateAndWait(offline, false));

            Assert.Equal(1, warnings);
            Assert.Equal(new[] { "Caf\u00e9 opens", "Road works" }, Items(offline).Select(i => i.Title));

            // A second failure within ten minutes shows the items without another warning.
            ModuleViewModel again = NewModule("rss", "test_offline", "rss2.xml");
            Assert.Equal(0, CountWarnings(() => UpdateAndWait(again, false)));
            Assert.Equal(2, Items(again).Count);

            // More than ten minutes after the last warning it shows again.
            FeedModuleDataProvider.LastDisconnectExceptionTime = DateTime.Now.AddMinutes(-11);
            ModuleViewModel later = NewModule("rss", "test_offline", "rss2.xml");
            Assert.Equal(1, CountWarnings(() => UpdateAndWait(later, false)));
        }

        [Fact]
        [Trait("Category", "NoNetwork")]
        public void WithoutNetworkTheSavedCopyIsShownAfterTheWarning()
        {
            // The raw file is written by hand from the feeds folder next to the test binaries, so
            // the module has a saved copy without any request reaching the server.
            ModuleViewModel module = NewModule("rss", "test_no_network", "rss2.xml");
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream raw = iso.CreateFile(module.IsoStoreRawFileName))
            {
                byte[] feed = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "feeds", "rss2.xml"));
                raw.Write(feed, 0, feed.Length);
            }

            // With the network unavailable, as the NoNetwork trait marks, the expected result is
            // one warning, then the two items from the hand-written copy.
            Assert.Equal(1, CountWarnings(() => UpdateAndWait(module, false)));
            Assert.Equal(2, Items(module).Count);
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public void ParsedItemsCacheGivesBackTheItems()
        {
            ModuleViewModel rss = NewModule("rss", "test_cache", "rss2.xml");
            UpdateAndWait(rss, false);

            // Writes the parsed-items file that the reader below opens by IsoStoreParsedFileName.
            rss.WriteItemsToIsoStore();
            // Only Type is set, because Items picks the list to compare by Type.
            ModuleViewModel readRss = new ModuleViewModel { Type = "rss" };
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (BinaryReader reader = new BinaryReader(iso.OpenFile(rss.IsoStoreParsedFileName, FileMode.Open, FileAccess.Read)))
            {
                readRss.Read(reader);
            }

            Assert.Equal(rss.LastParsed, readRss.LastParsed);
            // Strict mode compares members deeply and also fails when either side has members the
            // other lacks.
            Assert.Equivalent(Items(rss), Items(readRss), true);

            ModuleViewModel album = NewModule("album", "test_cache_album", "album.xml");
            UpdateAndWait(album, false);
            // Write and Read are also exercised on a plain memory stream, outside isolated
            // storage.
            MemoryStream stream = new MemoryStream();
            album.Write(new BinaryWriter(stream));
            // Rewound so that Read starts at the first written byte.
            stream.Position = 0;
            ModuleViewModel readAlbum = new ModuleViewModel { Type = "album" };
            readAlbum.Read(new BinaryReader(stream));

            Assert.Equivalent(Items(album), Items(readAlbum), true);

            // A module of another type keeps its dates and no items, in both stores.
            ModuleViewModel other = NewModule("video", "test_cache_other", "rss2.xml");
            other.LastParsed = new DateTime(2026, 12, 14, 9, 0, 0);
            other.WriteItemsToIsoStore();
            stream = new MemoryStream();
            other.Write(new BinaryWriter(stream));
            ModuleViewModel readOther = new ModuleViewModel { Type = "video" };
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream saved = iso.OpenFile(other.IsoStoreParsedFileName, FileMode.Open, FileAccess.Read))
            {
                MemoryStream copy = new MemoryStream();
                saved.CopyTo(copy);
                // The isolated-storage file must hold exactly the bytes that Write puts on a
                // stream, so both stores share one format.
                Assert.Equal(stream.ToArray(), copy.ToArray());
            }
            stream.Position = 0;
            readOther.Read(new BinaryReader(stream));
            Assert.Equal(other.LastParsed, readOther.LastParsed);
        }
    }
}
