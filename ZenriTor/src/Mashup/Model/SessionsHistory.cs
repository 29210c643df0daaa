/*
 * Holds tally links in the order they were added, in one backing list, with count, indexed read,
 * enumeration, append and clear.
 */
using System.Collections.Generic;

namespace ZenriTor.Mashup.Model
{
    /// <summary>
    /// The tally links that could not be sent yet, kept until a network is available.
    /// </summary>
    public class SessionsHistory
    {
        private readonly List<string> _pendingTallyLinks;

        public SessionsHistory()
            : this(new List<string>())
        {
        }

        public SessionsHistory(List<string> pendingTallyLinks)
        {
            // The given list is kept as it is, not copied, so changes made through either
            // reference show in both.
            _pendingTallyLinks = pendingTallyLinks;
        }

        public int GetPendingTallyLinksCount()
        {
            return _pendingTallyLinks.Count;
        }

        public string GetPendingTallyLinkAt(int index)
        {
            // An index outside zero to count minus one throws ArgumentOutOfRangeException.
            return _pendingTallyLinks[index];
        }

        public IEnumerable<string> GetPendingTallyLinks()
        {
            // Gives the live list, so adding or clearing during an enumeration makes that
            // enumeration throw.
            return _pendingTallyLinks;
        }

        public void AddPendingTallyLink(string tallyLink)
        {
            _pendingTallyLinks.Add(tallyLink);
        }

        public void ClearPendingTallyLinks()
        {
            _pendingTallyLinks.Clear();
        }
    }
}
