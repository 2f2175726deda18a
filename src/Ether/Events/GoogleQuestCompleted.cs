using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A Google Play quest was completed.
    /// </summary>
    public class GoogleQuestCompleted : EventObjectBase
    {
        public string questId;

        public GoogleQuestCompleted(string questId)
        {
            this.questId = questId;
        }
    }
}
