using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// An administrator gave a creature a passive ability, or took it away.
    /// </summary>
    public class ChangePassiveAbilityMessage
    {
        [Member(0)]
        public int collectionId { get; set; }

        [Member(1)]
        public CHANGE_ABILITY_ACTION_TYPE actionType { get; set; }

        [Member(2)]
        public int abilityId { get; set; }

        [Member(3)]
        public bool broken { get; set; }
    }
}
