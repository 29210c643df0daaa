using System;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Mashup
{
    /// <summary>
    /// Carries one item that FeedModuleDataProvider has just parsed.
    /// </summary>
    public class ItemParsedEventArgs : EventArgs
    {
        public ItemParsedEventArgs(ItemViewModel item)
        {
            Item = item;
        }

        public ItemViewModel Item { get; private set; }
    }
}
