using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The server's answer when a social network account is already tied to another player, to
    /// be merged with this one: the two accounts as the server has them (name, the furthest main
    /// mission unlocked, the deck), so that the player can choose before the merge.
    /// </summary>
    public class MergeBundle
    {
        /// <summary>The account the player is signed in to.</summary>
        [Member(1)]
        public FriendInfo mine { get; set; }

        /// <summary>The account the social network is tied to.</summary>
        [Member(2)]
        public FriendInfo other { get; set; }
    }
}
