using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using ZenriTor.Mashup.Model;

namespace ZenriTor.Mashup.ViewModel
{
    /// <summary>
    /// View model for one feed item, as FeedModuleDataProvider parses it, with the HTML the item
    /// page shows. The browsing history belongs to the item page's web view and is not saved.
    /// </summary>
    public class ItemViewModel : ModelBase, IBinarySerializable
    {
        #region Field

        private string _albumDisplayContent;

        #endregion

        #region Constructor

        public ItemViewModel()
        {
            BrowsingHistory = new List<Uri>();
        }

        #endregion

        #region Method

        /// <summary>
        /// Each character above 127 becomes a numeric HTML entity, so the web view shows it
        /// whatever encoding it assumes; e.g. "é" gives "&amp;#233;".
        /// </summary>
        public static string ConvertExtendedASCII(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > 127)
                {
                    int code = char.IsSurrogatePair(text, i) ? char.ConvertToUtf32(text, i++) : text[i];
                    sb.Append("&#").Append(code).Append(';');
                }
                else
                {
                    sb.Append(text[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// From now on ContentForDisplay is the format filled with the enclosure, e.g. an img
        /// element whose src is {0}.
        /// </summary>
        public void CreateAlbumDisplayContent(string format)
        {
            _albumDisplayContent = string.Format(format, Enclosure);
        }

        #endregion

        #region Properties

        public string Title { get; set; }
        public string Link { get; set; }
        public string Enclosure { get; set; }
        public string Guid { get; set; }
        public bool IsGuidPermaLink { get; set; }
        public string Summary { get; set; }
        public string Content { get; set; }
        public DateTime DatePublished { get; set; }
        public DateTime DateUpdated { get; set; }
        public string Author { get; set; }
        public string ThumbnailImageUrl { get; set; }
        public Visibility ThumbnailImageVisibility { get; set; }
        public List<Uri> BrowsingHistory { get; private set; }

        public bool IsThumbnailImageVisible
        {
            get { return ThumbnailImageVisibility == Visibility.Visible; }
        }

        /// <summary>
        /// The link, else the guid when it is a permalink, else null.
        /// </summary>
        public string LinkOrGuid
        {
            get
            {
                if (!string.IsNullOrEmpty(Link))
                    return Link;
                return IsGuidPermaLink ? Guid : null;
            }
        }

        /// <summary>
        /// The album content once created; otherwise the content, or the summary when there is
        /// none, with extended characters as entities.
        /// </summary>
        public string ContentForDisplay
        {
            get
            {
                if (_albumDisplayContent != null)
                    return _albumDisplayContent;
                return ConvertExtendedASCII(string.IsNullOrEmpty(Content) ? Summary : Content) ?? string.Empty;
            }
        }

        /// <summary>
        /// The length of ContentForDisplay without its tags; equal to its whole length when it
        /// holds no HTML.
        /// </summary>
        public int ContentForDisplayTextLength
        {
            get { return FeedModuleDataProvider._htmlRegEx.Replace(ContentForDisplay, "").Length; }
        }

        #endregion

        #region IBinarySerializable implementation

        /// <summary>
        /// Every parsed field, in the order Read reads them.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            WriteNullableString(writer, Title);
            WriteNullableString(writer, Link);
            WriteNullableString(writer, Enclosure);
            WriteNullableString(writer, Guid);
            writer.Write(IsGuidPermaLink);
            WriteNullableString(writer, Summary);
            WriteNullableString(writer, Content);
            writer.Write(DatePublished);
            writer.Write(DateUpdated);
            WriteNullableString(writer, Author);
            WriteNullableString(writer, ThumbnailImageUrl);
            writer.Write((int)ThumbnailImageVisibility);
        }

        public void Read(BinaryReader reader)
        {
            Title = ReadNullableString(reader);
            Link = ReadNullableString(reader);
            Enclosure = ReadNullableString(reader);
            Guid = ReadNullableString(reader);
            IsGuidPermaLink = reader.ReadBoolean();
            Summary = ReadNullableString(reader);
            Content = ReadNullableString(reader);
            DatePublished = reader.ReadDateTime();
            DateUpdated = reader.ReadDateTime();
            Author = ReadNullableString(reader);
            ThumbnailImageUrl = ReadNullableString(reader);
            ThumbnailImageVisibility = (Visibility)reader.ReadInt32();
        }

        /// <summary>
        /// A flag for a string present before it, so a missing field reads back as null.
        /// </summary>
        private static void WriteNullableString(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            writer.WriteString(value);
        }

        private static string ReadNullableString(BinaryReader reader)
        {
            bool present = reader.ReadBoolean();
            string value = reader.ReadString();
            return present ? value : null;
        }

        #endregion
    }
}
