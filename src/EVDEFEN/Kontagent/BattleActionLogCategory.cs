using Veltelix.Battle;
using Veltelix.BattleLogic;

namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Actions inside a battle: abilities, kills, glyphs and the hero's hand. Each names the
    /// creature that acted and which side it fought for.
    /// </summary>
    public class BattleActionLogCategory : LogCategoryBase
    {
        protected override string Category
        {
            get { return "BattleActionLog"; }
        }

        private JsonData GetCommonData()
        {
            var data = new JsonData();
            return data
                  .AddMissionCode()
                  .AddMissionTotalNumber()
                  .AddGrindNumber()
                  .AddDebugRestarts()
                  .AddIsCheatsOn()
                  .AddABTestGroup()
                  .AddBattleType()
                  .AddEnemyId()
                  .AddBossWaveNumber();
        }

        /// <summary>
        /// A missing unit is sent as an empty creature and "none" for its side.
        /// </summary>
        private JsonData GetActorData(Unit unit)
        {
            return GetCommonData()
                  .AddCreature(unit != null ? unit.UnitInstance : null)
                  .AddActionInitiator(unit != null ? unit.Side : (UnitSide?)null);
        }

        public void OnAbiltiyUsed(Unit caster)
        {
            SendEvent("AbilityUsed", GetActorData(caster).Get());
        }

        /// <summary>
        /// The attacker can be missing, e.g. for a death caused by an effect.
        /// </summary>
        public void OnCreatureKill(Unit attacker, Unit victim)
        {
            var data = GetActorData(attacker)
                  .AddKilledCreature(victim != null ? victim.UnitInstance : null)
                  .Get();
            SendEvent("CreatureKill", data);
        }

        public void OnGlyphUsed(Unit unit)
        {
            var data = GetActorData(unit);
            if (unit != null)
            {
                data.AddGlyphType(unit.UnitData.Race);
            }
            SendEvent("GlyphUsed", data.Get());
        }

        public void OnHeroAbilityUsed(int crystalsCost)
        {
            SendEvent("HandUsed", GetCommonData().AddCrystalsCost(crystalsCost).Get());
        }
    }
}
