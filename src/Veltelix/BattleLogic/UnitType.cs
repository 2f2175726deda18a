/*
 * Numbers unit types mostly in hundreds, with Unknown at 0.
 */
namespace Veltelix.BattleLogic
{
    public enum UnitType
    {
        Unknown = 0,
        Armor = 100,
        Assassin = 200,
        Aviak = 300,
        Bear = 400,
        Beholder = 500,
        Cerberus = 600,
        /// <summary>
        /// Demon (650) sits between Cerberus and Dragon, and no member uses 900, so these values
        /// are not a plain index.
        /// </summary>
        Demon = 650,
        Dragon = 700,
        Elemental = 800,
        Giant = 1000,
        Ifrit = 1100,
        Kobold = 1200,
        Macaco = 1300,
        Manticore = 1400,
        Mantis = 1500,
        Marten = 1600,
        Mermaid = 1700,
        Ogr = 1800,
        Racoon = 1900,
        Swamper = 2000,
        Tank = 2100,
        Tron = 2200,
        Velos = 2300,
        Witch = 2400,
        Wizard = 2500,
        Wolf = 2600,
        Yaga = 2700,
    }
}
