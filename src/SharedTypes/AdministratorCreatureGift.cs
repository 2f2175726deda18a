using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// An administrator gave the player a creature.
    /// </summary>
    public class AdministratorCreatureGift
    {
        [Member(0)]
        public CreatureGoods creature { get; set; }
    }
}
