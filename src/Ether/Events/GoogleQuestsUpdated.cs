using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The Google Play quests changed; News tells whether there are new ones.
    /// </summary>
    public class GoogleQuestsUpdated : EventObjectBase
    {
        public bool News;

        public GoogleQuestsUpdated(bool News)
        {
            this.News = News;
        }
    }
}
