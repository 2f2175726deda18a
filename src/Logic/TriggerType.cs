namespace Logic
{
    /// <summary>
    /// Groups start at 256-based blocks: briefings take 1 to 3, boss fight starts at 257, and build
    /// starts at 513.
    /// </summary>
    public enum TriggerType
    {
        invalid,

        // briefings
        battle_briefing_enter, // вход в брифинг
        battle_briefing_deck, // тапнули по карте
        battle_briefing_change, // тап по кнопке гайд

        // boss fight
        battle_fight_phase_auto = 257,
        battle_fight_phase_active = 258,

        battle_fight_ability_player = 259,
        battle_fight_ability_enemy = 260,

        // build
        build_block_phantom = 513,
        build_block_tap = 514,
        build_zone = 515,
        build_repick = 516,
		build_bottompanel = 517,
    }
}
