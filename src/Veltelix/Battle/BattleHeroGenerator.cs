using SharedTypes;
using Veltelix.BattleLogic;

namespace Veltelix.Battle
{
    /// <summary>
    /// Makes a hero with no player behind it: an army that the default army generator picks to the
    /// strength of the player's deck, so the fight is an even one.
    /// </summary>
    public class BattleHeroGenerator
    {
        private static BattleHeroGenerator m_instance;

        public static BattleHeroGenerator Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new BattleHeroGenerator();
                }
                return m_instance;
            }
        }

        public BattleHero Generate(UnitSide heroSide)
        {
            int effect = UserData.UnitCollection.GetDeckEffect();
            return BattleHero.Create(string.Empty, ArmyGenerator.defaultGenerator.getArmyInstByEffect(effect), heroSide);
        }
    }
}
