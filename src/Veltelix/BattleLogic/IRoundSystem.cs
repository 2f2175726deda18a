/*
 * Describes the round loop of a battle between two heroes, exposing its RoundState, round number,
 * current turn, state timer and glyph spawn queue.
 */
namespace Veltelix.BattleLogic
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    public interface IRoundSystem
    {
        event Action<RoundState> StateChanged;
        event Action<IUnit, UnitRace, int> NextGlyphSetted;

        RoundState State { get; }
        int RoundNumber { get; }
        IBattlefield Battlefield { get; }
        bool IsPlayerTurn { get; }
        bool AivsAi { get; set; }

        float StateTimeLeft { get; }
        /// <summary>
        /// This queue is exposed read-only, while ChangeGlyphSpawnQueue returns a List.
        /// </summary>
        ReadOnlyCollection<GlyphSpawnInfo> GlyphSpawnQueue { get; }

        void Start(IHero agressor, IHero defender, IBattlefield battlefield);
        void Update();
        void Stop();

        /// <summary>
        /// position is nullable, so a glyph can be queued for a race, side and round without a set
        /// position.
        /// </summary>
        void SetGlyphInQueue(UnitRace race, UnitSide side, UnitPos? position, int roundNumber);
        List<GlyphSpawnInfo> ChangeGlyphSpawnQueue();

        void AddActionToQueue(IHeroAction action);

        void Dispose();
    }
}
