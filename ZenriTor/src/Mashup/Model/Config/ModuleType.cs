/*
 * Enumerates module types; the values shown are rss and unittest_rss.
 */
namespace ZenriTor.Mashup.Model.Config
{
    public enum ModuleType
    {
        rss,
        unittest_rss
    }
}
