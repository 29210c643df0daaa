/*
 * Checks MainViewModel.PerformTallyRequest against a local server. The config read from the
 * shipped file is pointed at that server through GarbeDexHost. Pending links are kept in
 * sessions_history.dat in isolated storage, written and read with the WriteList and ReadList
 * helpers. With a network, the queued links and the current one are sent and the queue is emptied;
 * without one, each call adds the current link to the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Phone.Info;
using Xunit;
using ZenriTor.Mashup.Model.Config;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Tests
{
    public class TallyTests : IDisposable
    {
        private const string SessionsHistoryFileName = "sessions_history.dat";

        private readonly FeedServer _server = new FeedServer();
        private readonly MainViewModel _viewModel;
        /// <summary>
        /// DeviceUniqueId bytes as lowercase hex; the same text is used as the link's udid and
        /// inside its hash.
        /// </summary>
        private readonly string _udid = Convert.ToHexString((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId")).ToLowerInvariant();

        public TallyTests()
        {
            Config config = ConfigTests.ReadShippedConfig();
            // Every tally request of this view model then goes to the local server.
            config.GarbeDexHost = _server.BaseUrl;
            _viewModel = new MainViewModel(config);
        }

        public void Dispose()
        {
            _server.Dispose();
            FeedServer.DeleteFromIsoStore(SessionsHistoryFileName);
        }

        private string CurrentTallyLink()
        {
            // Convert.ToHexString gives uppercase hex, so k is the uppercase MD5 of the fixed
            // prefix, the udid and "1", matching app=1 and build=1.
            string k = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("TALLY_SALT_PLACEHOLDER" + _udid + "1")));
            return "/analytics/log_application_download?udid=" + _udid + "&app=1&build=1&k=" + k;
        }

        private static List<string> PendingTallyLinks()
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (BinaryReader reader = new BinaryReader(iso.OpenFile(SessionsHistoryFileName, FileMode.Open, FileAccess.Read)))
            {
                // FileMode.Open fails when the file is missing, so this also checks that the queue
                // file exists.
                return reader.ReadList();
            }
        }

        [Fact]
        public void TallySendsTheQueuedLinksAndTheCurrentOneAndEmptiesTheQueue()
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (BinaryWriter writer = new BinaryWriter(iso.OpenFile(SessionsHistoryFileName, FileMode.Create, FileAccess.Write)))
            {
                // The queue holds one valid link to the server and one string that is not a URL;
                // only the valid one is expected to reach the server, together with the current
                // link.
                writer.WriteList(new List<string> { _server.BaseUrl + "/analytics/log_application_download?udid=queued", "not a link" });
            }

            _viewModel.PerformTallyRequest();

            Assert.True(_server.WaitForRequests(2));
            // Requests can arrive in either order, so they are sorted by length; the queued path
            // is the shorter one.
            Assert.Equal(new[] { "/analytics/log_application_download?udid=queued", CurrentTallyLink() }, _server.Requests.ToArray().OrderBy(r => r.Length));
            Assert.Empty(PendingTallyLinks());
        }

        [Fact]
        [Trait("Category", "NoNetwork")]
        public void TallyWithoutNetworkQueuesTheLink()
        {
            // The test needs the network to be unavailable, hence the NoNetwork trait.
            Assert.False(_viewModel.GetIsNetworkAvailable());

            _viewModel.PerformTallyRequest();
            _viewModel.PerformTallyRequest();

            // Two calls queue two identical full links, base URL included, and nothing is sent.
            Assert.Equal(new[] { _server.BaseUrl + CurrentTallyLink(), _server.BaseUrl + CurrentTallyLink() }, PendingTallyLinks());
            Assert.Empty(_server.Requests);
        }
    }
}
