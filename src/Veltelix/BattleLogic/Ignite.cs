/*
 * DamageOverTime debuff that adds only its type, Ignite; ToCondition maps it to the Ignite
 * condition.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class Ignite : DamageOverTime
    {
        public Ignite(int value, int duration) : base(value, duration)
        {
        }

        public override DebuffType Type
        {
            get
            {
                return DebuffType.Ignite;
            }
        }
    }
}
