using System.Collections.Generic;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The arena season's reward: the goods, the player's rank and the league's name by language
    /// key.
    /// </summary>
    public class PvPArenaRewardMessage
    {
        public PvPArenaRewardMessage()
        {
            leagueName = new Dictionary<string, string>();
        }

        [Member(0)]
        public int goodsId { get; set; }

        [Member(1)]
        public int timeStamp { get; set; }

        [Member(2)]
        public int rank { get; set; }

        [Member(3)]
        public Dictionary<string, string> leagueName { get; set; }
    }
}
