/*
 * Checks that Hex writes lowercase and decodes any case. Also checks the adds, clears and
 * enumeration of RssItemObservableCollection, and the order of the change notices it raises.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xunit;
using ZenriTor.Crypto;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Tests
{
    public class CryptoAndCollectionTests
    {
        [Fact]
        public void HexEncodesAndDecodes()
        {
            // The bytes 0x00 and 0xff test a leading zero digit and the top byte value.
            byte[] data = { 0x00, 0x0f, 0xa5, 0xff };

            Assert.Equal("000fa5ff", Hex.ToHexString(data));
            // Offset 1 and length 2 pick the middle bytes 0x0f and 0xa5.
            Assert.Equal("0fa5", Hex.ToHexString(data, 1, 2));
            // The decode input mixes upper and lower case, and both are accepted.
            Assert.Equal(data, Hex.Decode("000FA5ff"));
            Assert.Equal(data, Hex.Decode(Hex.Encode(data)));
        }

        [Fact]
        public void RssItemCollectionAnnouncesAddsAndClears()
        {
            RssItemObservableCollection items = new RssItemObservableCollection();
            // Indexing the empty collection through IList is expected to give null rather than
            // throw.
            Assert.Null(((IList<ItemViewModel>)items)[0]);
            List<string> notices = new List<string>();
            items.PropertyChanged += (s, e) => notices.Add(e.PropertyName);
            // Add notices carry their new index, so the expected list also checks where each item
            // went.
            items.CollectionChanged += (s, e) => notices.Add(e.Action + (e.Action == NotifyCollectionChangedAction.Add ? "@" + e.NewStartingIndex : ""));

            ItemViewModel first = new ItemViewModel { Title = "first" };
            items.AddData(first);
            // Adding with the second argument true raises the same notices as the plain add, as
            // the expected list shows.
            items.AddData(new ItemViewModel { Title = "second" }, true);

            Assert.Equal(2, items.Count);
            Assert.Same(first, ((IList<ItemViewModel>)items)[0]);
            Assert.Equal(new[] { "first", "second" }, items.Select(i => i.Title));

            // An add from the parsing thread while the list is being walked leaves that walk as it was.
            IEnumerator<ItemViewModel> walk = items.GetEnumerator();
            walk.MoveNext();
            items.AddData(new ItemViewModel { Title = "third" }, true);
            // The walk sees only the two items it started with: one more step succeeds, then the
            // walk ends.
            Assert.True(walk.MoveNext());
            Assert.False(walk.MoveNext());

            items.ClearData();
            // A second clear of an already empty list still raises Reset, which gives the two
            // Reset notices expected.
            items.ClearData();

            Assert.Empty(items);
            Assert.Null(((IList<ItemViewModel>)items)[0]);
            // Each add raises Count and then Add with its index; each clear raises only Reset.
            Assert.Equal(new[] { "Count", "Add@0", "Count", "Add@1", "Count", "Add@2", "Count", "Reset", "Reset" }, notices);
        }
    }
}
