using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A Google Play quest advanced to progress of target.
    /// </summary>
    public class GoogleQuestProgress : EventObjectBase
    {
        public string questId;
        public long progress;
        public long target;

        public GoogleQuestProgress(string questId, long progress, long target)
        {
            this.questId = questId;
            this.progress = progress;
            this.target = target;
        }
    }
}
