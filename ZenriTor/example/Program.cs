using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ZenriTor.Mashup.ViewModel;

namespace ZenriTor.Example
{
    /// <summary>
    /// Does the app's part for one module: updates it from its feed URL and prints its items.
    /// Usage: ZenriTor.Example FEED_URL rss|album
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ZenriTor.Example FEED_URL rss|album");
                return 2;
            }

            // The saved copy of a feed is kept under the module's key, so each URL gets its own.
            ModuleViewModel module = new ModuleViewModel
            {
                Url = args[0],
                Type = args[1],
                Name = args[0],
                PrimaryKey = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(args[0])))
            };

            SemaphoreSlim updated = new SemaphoreSlim(0);
            module.Updated += (sender, e) => updated.Release();
            try
            {
                module.UpdateModuleViewModel(true);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }

            if (!updated.Wait(TimeSpan.FromMinutes(2)))
            {
                Console.Error.WriteLine("error: no answer from " + args[0]);
                return 1;
            }

            ICollection<ItemViewModel> items = module.Type == "album" ? (ICollection<ItemViewModel>)module.AlbumItems : module.RssItems;
            // A failed download is reported with no items, and the saved copy, if any, follows.
            if (items.Count == 0)
            {
                updated.Wait(TimeSpan.FromSeconds(2));
            }

            foreach (ItemViewModel item in items)
            {
                Console.WriteLine(item.Title);
                Console.WriteLine("  date:      " + item.DatePublished);
                Console.WriteLine("  link:      " + item.LinkOrGuid);
                Console.WriteLine("  thumbnail: " + item.ThumbnailImageUrl);
            }
            return 0;
        }
    }
}
