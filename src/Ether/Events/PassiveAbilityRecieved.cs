using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The player got a passive ability.
    /// </summary>
    public class PassiveAbilityRecieved : EventObjectBase
    {
        public PassiveAbilityData passiveAbility;

        public PassiveAbilityRecieved(PassiveAbilityData passiveAbility)
        {
            this.passiveAbility = passiveAbility;
        }
    }
}
