/*
 * A ModuleViewModel subtype marked IBinarySerializable that adds only an empty constructor.
 */
namespace ZenriTor.Mashup.ViewModel
{
    public class SyndicationFeedViewModel : ModuleViewModel, IBinarySerializable
    {
        public SyndicationFeedViewModel()
        {
        }
    }
}
