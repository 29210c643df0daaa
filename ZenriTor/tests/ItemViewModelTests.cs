/*
 * Checks how ItemViewModel picks its link and what content it shows, along with that content's
 * text length. Also checks that its binary form reads back field for field and uses exactly the
 * bytes written.
 */
using System;
using System.IO;
using System.Windows;
using Xunit;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Tests
{
    public class ItemViewModelTests
    {
        [Fact]
        public void LinkOrGuidTakesTheLinkElseAPermaLinkGuid()
        {
            // A non-empty link wins even when the guid is a permalink.
            Assert.Equal("http://localhost:8000/a", new ItemViewModel { Link = "http://localhost:8000/a", Guid = "http://localhost:8000/b", IsGuidPermaLink = true }.LinkOrGuid);
            // An empty link counts as missing, so the permalink guid is used.
            Assert.Equal("http://localhost:8000/b", new ItemViewModel { Link = "", Guid = "http://localhost:8000/b", IsGuidPermaLink = true }.LinkOrGuid);
            // A guid that is not a permalink is not used, so the result is null.
            Assert.Null(new ItemViewModel { Guid = "news-1", IsGuidPermaLink = false }.LinkOrGuid);
        }

        [Fact]
        public void ContentForDisplayRules()
        {
            // Plain short text: its text length is its whole length, so the item page opens the link.
            ItemViewModel plain = new ItemViewModel { Summary = "Short text" };
            Assert.Equal("Short text", plain.ContentForDisplay);
            Assert.Equal(plain.ContentForDisplay.Length, plain.ContentForDisplayTextLength);

            // HTML content comes before the summary, and its tags do not count as text.
            ItemViewModel html = new ItemViewModel { Summary = "summary", Content = "<p>caf\u00e9 \U0001F600</p>" };
            // é becomes entity 233, and the emoji, a surrogate pair, becomes the one code point
            // 128512; the tags are kept.
            Assert.Equal("<p>caf&#233; &#128512;</p>", html.ContentForDisplay);
            // The expected length is the converted text between the tags, with each entity counted
            // in full.
            Assert.Equal("caf&#233; &#128512;".Length, html.ContentForDisplayTextLength);

            // With neither content nor summary the result is an empty string, not null.
            Assert.Equal("", new ItemViewModel().ContentForDisplay);

            ItemViewModel album = new ItemViewModel { Content = "<p>photo</p>", Enclosure = "http://localhost:8000/photos/1.jpg" };
            album.CreateAlbumDisplayContent("<img src=\"{0}\" />");
            // Once album content has been created, it is shown instead of the HTML content.
            Assert.Equal("<img src=\"http://localhost:8000/photos/1.jpg\" />", album.ContentForDisplay);
        }

        [Fact]
        public void BinaryFormGivesBackEveryParsedField()
        {
            ItemViewModel written = new ItemViewModel
            {
                Title = "Title", Link = "http://localhost:8000/1", Enclosure = "http://localhost:8000/1.jpg",
                Guid = "guid-1", IsGuidPermaLink = true, Summary = "Summary", Content = "<p>Content</p>",
                DatePublished = new DateTime(2026, 12, 13, 8, 30, 0, DateTimeKind.Utc), DateUpdated = new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Local),
                Author = "Ann", ThumbnailImageUrl = "http://localhost:8000/t.jpg", ThumbnailImageVisibility = Visibility.Visible
            };
            MemoryStream stream = new MemoryStream();
            // The generic Write extension calls the item's own Write.
            new BinaryWriter(stream).Write(written);
            stream.Position = 0;

            // ReadGeneric makes a new item and fills it from the stream.
            ItemViewModel read = new BinaryReader(stream).ReadGeneric<ItemViewModel>();

            // Strict equivalence compares the public properties; BrowsingHistory is not written,
            // and it is empty on both sides.
            Assert.Equivalent(written, read, true);
            // Stopping exactly at the end of the stream shows that Read uses exactly the bytes
            // Write produced.
            Assert.Equal(stream.Length, stream.Position);
        }
    }
}
