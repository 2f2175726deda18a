/*
 * DamageOverTime debuff that adds only its type, Shock; ToCondition maps it to Shock.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class Shock : DamageOverTime
    {
        public Shock(int value, int duration) : base(value, duration)
        {
        }

        public override DebuffType Type
        {
            get
            {
                return DebuffType.Shock;
            }
        }
    }
}
