/*
 * Checks three things. The bundled app_config.json must read into a Config from which
 * MainViewModel takes the expected name, ad, build, version, host and marketplace values. Changing
 * the ad type, ad tag, build and marketplace settings must have the expected effect. A config
 * cached in the isolated store must read back with the same values, colors, modules and favorites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Media;
using Xunit;
using ZenriTor.Mashup.Model.Config;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// The app's bundled app_config.json, read as Application.LoadConfig reads it.
        /// </summary>
        internal static Config ReadShippedConfig()
        {
            // AppContext.BaseDirectory is the test output folder, so the file must be copied there
            // with the build; without it this throws FileNotFoundException before any assertion
            // runs.
            using (FileStream stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "app_config.json")))
            {
                // DataContractJsonSerializer matches JSON keys to DataMember names, so a renamed
                // key leaves its property at its default instead of failing.
                return (Config)new DataContractJsonSerializer(typeof(Config)).ReadObject(stream);
            }
        }

        [Fact]
        public void ShippedConfigFillsTheMainViewModel()
        {
            Config config = ReadShippedConfig();

            MainViewModel viewModel = new MainViewModel(config);

            // These expected values come from the bundled file, so changing that file means
            // changing them here.
            Assert.Equal("ZenriTor Mashup", viewModel.Application.DisplayName);
            Assert.Equal("ZenriTor Support", viewModel.Application.ApplicationInfo.SupportContact);
            Assert.False(viewModel.HasAd);
            Assert.Equal(Visibility.Collapsed, viewModel.AdVisibility);
            Assert.Equal("1", viewModel.BuildId);
            Assert.Equal("1", viewModel.AppId);
            Assert.Equal("1.0.1", viewModel.AppVersion);
            Assert.Equal("http://localhost:8000", viewModel.GarbeDexHost);
            Assert.False(viewModel.FromMarketplace);
            // Module order follows the JSON array: the rss module first, then the album.
            Assert.Equal(new[] { "rss", "album" }, config.Modules.ConvertAll(m => m.Fields.Type));

            // Each icon address is read from its own key.
            MemoryStream icons = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("{\"icon_152_url\": \"icon152.png\", \"icon_512_url\": \"icon512.png\"}"));
            // A one-key JSON object is read through the Application contract, so only the icon
            // key's mapping is tested, apart from the bundled file.
            Assert.Equal("icon152.png", ((Application)new DataContractJsonSerializer(typeof(Application)).ReadObject(icons)).Icon152Url);
        }

        [Fact]
        public void AdTagBuildAndMarketplaceRules()
        {
            Config config = ReadShippedConfig();
            config.Configuration.AdType = "microsoft";
            // The tag is expected to split at its colon, giving AdTag1 and AdTag2.
            config.Configuration.AdTag = "test_client:abc";
            // With no build, the version is expected to end in "unknown" instead of a build id.
            config.Build = null;
            // Setting only EmulateMarketplace is expected to make FromMarketplace true.
            config.EmulateMarketplace = true;

            MainViewModel viewModel = new MainViewModel(config);

            Assert.True(viewModel.HasAd);
            Assert.Equal(Visibility.Visible, viewModel.AdVisibility);
            Assert.Equal("test_client", viewModel.AdTag1);
            Assert.Equal("abc", viewModel.AdTag2);
            Assert.True(viewModel.IsAdTestMode);
            Assert.Equal("1.0.unknown", viewModel.AppVersion);
            Assert.True(viewModel.FromMarketplace);

            // Only the exact "microsoft" turns ads on; a tag without one colon keeps the old parts.
            config.Configuration.AdType = "Microsoft";
            config.Configuration.AdTag = "a:b:c";
            // These checks read config.Configuration directly, since the view model was built from
            // the earlier values.
            Assert.False(config.Configuration.HasAd);
            Assert.Equal("test_client", config.Configuration.AdTag1);
        }

        [Fact]
        public void ConfigCacheGivesBackWhatWasWritten()
        {
            Config config = ReadShippedConfig();
            config.Configuration.AdType = "microsoft";
            config.Configuration.AdTag = "client:tag";
            MainViewModel written = new MainViewModel(config);
            // The header image and colors are set after construction, so the round trip also
            // covers values that do not come from the config.
            written.HeaderImage = "HeaderBanner.png";
            written.HeaderBackgroundColor = Color.FromArgb(255, 32, 96, 160);
            written.HeaderTitleBackgroundColor = Color.FromArgb(255, 1, 2, 3);
            written.RowTitleColor = Color.FromArgb(255, 4, 5, 6);
            // An alpha of 128 checks that the alpha channel comes back, not only red, green and
            // blue.
            written.RowDescriptionColor = Color.FromArgb(128, 7, 8, 9);
            foreach (Module m in config.Modules)
            {
                // Each module goes into Modules under its primary key and into FavoriteModules as
                // well, so the write covers both collections.
                ModuleViewModel module = new ModuleViewModel { Type = m.Fields.Type, Name = m.Fields.Name, PrimaryKey = m.PrimaryKey, Url = m.Fields.Url, Icon = "moduleicons/default.png" };
                written.Modules.Add(module.PrimaryKey, module);
                written.FavoriteModules.Add(module);
            }

            // The cache file is deleted in finally, even when an assertion fails, so later tests
            // do not read this config.
            try
            {
                MainViewModel.WriteConfigToIsoStore(written);
                MainViewModel read = MainViewModel.ReadConfigFromIsoStore();

                Assert.Equal(written.AppVersion, read.AppVersion);
                Assert.Equal(written.GarbeDexHost, read.GarbeDexHost);
                Assert.Equal(written.AppId, read.AppId);
                Assert.Equal(written.BuildId, read.BuildId);
                Assert.True(read.HasAd);
                Assert.Equal("client", read.AdTag1);
                Assert.Equal("tag", read.AdTag2);
                Assert.Equal("ZenriTor Mashup", read.Application.DisplayName);
                Assert.Equal("ZenriTor Support", read.Application.ApplicationInfo.SupportContact);
                Assert.Equal("HeaderBanner.png", read.HeaderImage);
                Assert.Equal(written.HeaderBackgroundColor, read.HeaderBackgroundColor);
                Assert.Equal(written.HeaderTitleBackgroundColor, read.HeaderTitleBackgroundColor);
                Assert.Equal(written.RowTitleColor, read.RowTitleColor);
                Assert.Equal(written.RowDescriptionColor, read.RowDescriptionColor);
                // "1" and "2" are the primary keys from the bundled file, expected in the order
                // they were added.
                Assert.Equal(new[] { "1", "2" }, read.Modules.Keys);
                ModuleViewModel album = read.Modules["2"];
                // The album's fields are compared as one array, so a failure shows all of them
                // together.
                Assert.Equal(new[] { "Photos", "2", "http://localhost:8000/album.xml", "moduleicons/default.png", "album" },
                    new[] { album.Name, album.PrimaryKey, album.Url, album.Icon, album.Type });
                // Favorites are expected back in their written order, News before Photos.
                Assert.Equal(new[] { "News", "Photos" }, read.FavoriteModules.ConvertAll(m => m.Name));
            }
            finally
            {
                // ConfigFileName is the name the cache write used, so this deletes exactly that
                // file.
                FeedServer.DeleteFromIsoStore(MainViewModel.ConfigFileName);
            }
        }
    }
}
