/*
 * Checks that MainViewModel session state survives two round trips: WriteToIsoStore with
 * ReadStateFromIsoStore through a state file, and SaveState with RestoreState through
 * PhoneApplicationService.Current.State, a static in-memory dictionary. Each test removes what it
 * leaves behind in a finally block, the state file in one and the shared dictionary and static
 * disconnect time in the other, so later tests find no leftover session.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.Shell;
using Xunit;
using ZenriTor.Mashup;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Tests
{
    public class StateTests
    {
        private static ModuleViewModel NewModule(string primaryKey)
        {
            // Name and Url are built from the key, so a module read back can be checked by
            // PrimaryKey and Url alone.
            return new ModuleViewModel { Name = "Module " + primaryKey, PrimaryKey = primaryKey, Url = "http://localhost:8000/" + primaryKey + ".xml", Icon = "moduleicons/default.png", Type = "rss" };
        }

        [Fact]
        public void StateFileGivesBackItemModuleAndNumber()
        {
            MainViewModel written = new MainViewModel();
            written.CurrentItem = new ItemViewModel { Title = "Saved item", Link = "http://localhost:8000/news/1" };
            written.CurrentModule = NewModule("7");
            written.CurrentModuleNumber = 2;

            try
            {
                written.WriteToIsoStore();
                // Read into a fresh instance, so nothing can come back from the written one.
                MainViewModel read = MainViewModel.ReadStateFromIsoStore(new MainViewModel());

                Assert.Equal("Saved item", read.CurrentItem.Title);
                Assert.Equal("http://localhost:8000/news/1", read.CurrentItem.LinkOrGuid);
                Assert.Equal("7", read.CurrentModule.PrimaryKey);
                Assert.Equal("http://localhost:8000/7.xml", read.CurrentModule.Url);
                Assert.Equal(2, read.CurrentModuleNumber);

                // Without an item or module the flags alone are written, and the number still follows.
                written.CurrentItem = null;
                written.CurrentModule = null;
                written.CurrentModuleNumber = 3;
                written.WriteToIsoStore();
                read = MainViewModel.ReadStateFromIsoStore(new MainViewModel());

                Assert.Null(read.CurrentItem);
                // Without a saved module the reader still returns a module, one with an empty
                // primary key, while CurrentItem stays null.
                Assert.Equal(string.Empty, read.CurrentModule.PrimaryKey);
                Assert.Equal(3, read.CurrentModuleNumber);
            }
            finally
            {
                // Deleted in finally, so a failed assertion leaves no state file for other tests.
                FeedServer.DeleteFromIsoStore(MainViewModel.StateFileName);
            }
        }

        [Fact]
        public void SaveStateAndRestoreStateKeepTheSession()
        {
            MainViewModel saved = new MainViewModel();
            saved.Modules.Add("1", NewModule("1"));
            saved.Modules.Add("2", NewModule("2"));
            // The item added to module 1 is expected to be gone after the restore.
            saved.Modules["1"].RssItems.AddData(new ItemViewModel { Title = "dropped" });
            // A separate object with the same key as Modules["2"]; after the restore this very
            // instance is expected in CurrentModule, in Modules["2"] and among the favorites.
            ModuleViewModel current = NewModule("2");
            saved.CurrentModule = current;
            saved.CurrentModuleNumber = 1;
            saved.CurrentItem = new ItemViewModel { Title = "Reading" };
            DateTime disconnected = new DateTime(2026, 12, 14, 9, 0, 0);
            // Set before saving and cleared right after, so only RestoreState can bring the value
            // back.
            FeedModuleDataProvider.LastDisconnectExceptionTime = disconnected;

            try
            {
                saved.SaveState();
                FeedModuleDataProvider.LastDisconnectExceptionTime = default(DateTime);

                MainViewModel restored = new MainViewModel();
                restored.RestoreState();

                Assert.Equal("Reading", restored.CurrentItem.Title);
                Assert.Same(current, restored.CurrentModule);
                Assert.Equal(1, restored.CurrentModuleNumber);
                Assert.Same(current, restored.Modules["2"]);
                // Favorites come back in the order of the saved module keys.
                Assert.Equal(new[] { "1", "2" }, restored.FavoriteModules.ConvertAll(m => m.PrimaryKey));
                Assert.Same(restored.Modules["2"], restored.FavoriteModules[1]);
                Assert.Empty(restored.Modules["1"].RssItems);
                Assert.Equal(disconnected, FeedModuleDataProvider.LastDisconnectExceptionTime);
            }
            finally
            {
                // State is one static dictionary shared by all tests, so it is emptied here.
                PhoneApplicationService.Current.State.Clear();
                FeedModuleDataProvider.LastDisconnectExceptionTime = default(DateTime);
            }
        }
    }
}
