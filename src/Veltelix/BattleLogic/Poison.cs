/*
 * DamageOverTime debuff that adds only its type, Poison; ToCondition maps it to the Poison
 * condition.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class Poison : DamageOverTime
    {
        public Poison(int value, int duration) : base(value, duration)
        {
        }

        public override DebuffType Type
        {
            get
            {
                return DebuffType.Poison;
            }
        }
    }
}
