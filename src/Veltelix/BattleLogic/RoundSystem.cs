/*
 * Runs one battle's rounds as a state machine driven by repeated Update calls. Each step starts a
 * transition to the next RoundState. The transition waits until the view reports the current state
 * Done, then switches state and runs an optional callback, so view timing gates every step. Within
 * a round, a nested auto-attack sub-machine runs first. Then the player (agressor) and AI
 * (defender) turns drain a shared queue of hero actions. Glyphs are scheduled in a spawn queue
 * that units extend through SetNextGlyph. Start must run from Idle before Update does anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Veltelix.BattleLogic
{
    /// <summary>
    /// View stub that reports every state Done at once and never times out. Each transition
    /// therefore completes on the first Update that checks it.
    /// </summary>
    public class RoundSystemViewMock : IRoundSystemView
    {
        public RoundSystemViewMock()
        {
        }

        public float StateTimeLeft
        {
            get { return 0f; }
        }

        public bool IsStateTimeUp()
        {
            return false;
        }

        public StateStatus Update(RoundState currentState)
        {
            return StateStatus.Done;
        }

        public StateStatus Update(AutoAttackState currentState)
        {
            return StateStatus.Done;
        }

        public void Dispose()
        {
        }
    }

	public class RoundSystem
        : IRoundSystem
    {
        #region Classes
        private class RoundTransition
        {
            private readonly RoundSystem m_roundSystem;
            private RoundState? m_state;
            private Action m_onComplete;

            public RoundTransition(RoundSystem roundSystem)
            {
                m_roundSystem = roundSystem;
            }

            public void Start(RoundState state, Action onComplete = null)
            {
                m_state = state;
                m_onComplete = onComplete;
            }

            /// <summary>
            /// Returns Done when nothing is pending. If the target already equals the current
            /// state, the transition is dropped without running the callback. Otherwise the view's
            /// Update for the current state decides. Until it returns Done, that status is passed
            /// back and the state stays the same. After that, State is set, which can raise
            /// StateChanged, and the callback runs after the switch.
            /// </summary>
            public StateStatus Update()
            {
                if (m_state.HasValue == false) return StateStatus.Done;
                if (m_state.Value == m_roundSystem.m_state)
                {
                    Stop();
                    return StateStatus.Done;
                }

                var status = m_roundSystem.m_view.Update(m_roundSystem.m_state);
                if (status != StateStatus.Done) return status;

                m_roundSystem.State = m_state.Value;
                if(m_onComplete != null)
                    m_onComplete();
                Stop();
                
                return StateStatus.Done;
            }

            public void Stop()
            {
                m_state = null;
                m_onComplete = null;
            }
        }

        /// <summary>
        /// Same pattern as RoundTransition but for the auto-attack sub-states. It has no callback
        /// and no change event, because the field is written directly.
        /// </summary>
        private class AutoAttackTransition
        {
            private readonly RoundSystem m_roundSystem;
            private AutoAttackState? m_state;

            public AutoAttackTransition(RoundSystem roundSystem)
            {
                m_roundSystem = roundSystem;
            }

            public void Start(AutoAttackState state)
            {
                m_state = state;
            }

            public StateStatus Update()
            {
                if (m_state.HasValue == false) return StateStatus.Done;
                if (m_state.Value == m_roundSystem.m_autoAttackState)
                {
                    m_state = null;
                    return StateStatus.Done;
                }

                var status = m_roundSystem.m_view.Update(m_roundSystem.m_autoAttackState);
                if (status != StateStatus.Done) return status;

                m_roundSystem.m_autoAttackState = m_state.Value;
                m_state = null;

                return StateStatus.Done;
            }

            public void Stop()
            {
                m_state = null;
            }
        }
        #endregion

        /// <summary>
        /// Number of single attacks per auto-attack phase. Each NextTurn counts one and alternates
        /// sides, so six means three turns per side.
        /// </summary>
        public const int AutoAttackCount = 6;

        private static readonly Random s_random = new Random(DateTime.Now.Millisecond/3);

        private readonly LinkedList<IHeroAction> m_actionsQueue = new LinkedList<IHeroAction>();
        /// <summary>
        /// Per-side cursor into m_unitsBySide, indexed by (int)UnitSide like that array.
        /// </summary>
        private readonly int[] m_autoAttackIndices;
        private readonly IUnit[][] m_unitsBySide = new IUnit[2][];

        private bool m_autoAttack = true;
        private int m_autoAttackNumber;
        private UnitSide m_autoAttackSide;
        private AutoAttackState m_autoAttackState;
        private AutoAttackTransition m_autoAttackTransition;
        
        private IHero m_agressor;
        private IHero m_defender;
        private IBattlefield m_battlefield;

        private RoundState m_state;
        private int m_roundNumber;
        private bool m_playerUseAbility;
        /// <summary>
        /// When true, IsPlayerMakeDecision lets the agressor's AI pick actions instead of waiting
        /// for the player.
        /// </summary>
        private bool m_aiVsAi;
        private RoundTransition m_roundTransition;

        private GlyphSystem m_glyphSystem;
        private GlyphGenerator m_glyphGenerator;
        private List<GlyphSpawnInfo> m_glyphSpawnQueue;

        private IRoundSystemView m_view;

        // вызывается при любом изменении очереди, передаёт очередь и текущий номер раунда
        public Action<ReadOnlyCollection<GlyphSpawnInfo>, int> GlyphSpawnQueueChangedEvent;

        public event Action<RoundState> StateChanged;
        public event Action<IUnit, UnitRace, int> NextGlyphSetted;

        /// <summary>
        /// With no queue given, the generator builds one. Otherwise a new list is filled with each
        /// entry's Clone result, so inserts and replacements here leave the caller's list alone.
        /// </summary>
        public RoundSystem(GlyphGenerator glyphGenerator, List<GlyphSpawnInfo> spawnQueue)
        {
        	m_autoAttack = true;
            m_autoAttackIndices = new int[2];
            m_unitsBySide = new IUnit[2][];
            m_glyphGenerator = glyphGenerator;
            if (spawnQueue == null)
            {
                m_glyphSpawnQueue = glyphGenerator.CreateSpawnQueue();
            }
            else
            {
                m_glyphSpawnQueue = new List<GlyphSpawnInfo>(spawnQueue.Count);
                for (int i = 0; i < spawnQueue.Count; i++)
                {
                    m_glyphSpawnQueue.Add(spawnQueue[i].Clone());
                }            
            }
        }

        /// <summary>
        /// Splits the battlefield's units by side: anything not Agressor goes to defenders. It
        /// shuffles each side, then resets cursors, counter and sub-state, so the phase begins with
        /// the agressor's first shuffled unit. On the first Start the transition is still null, so
        /// Stop is skipped. Start creates the transition only afterwards.
        /// </summary>
        private void InitAutoAttack(IBattlefield battlefield)
        {
            ReadOnlyCollection<IUnit> units = battlefield.GetAllUnits();
            List<IUnit> agressorUnits = new List<IUnit>(3);
            List<IUnit> defenderUnits = new List<IUnit>(3);
            foreach (IUnit unit in units)
            {
                if (unit.Side == UnitSide.Agressor)
                {
                    agressorUnits.Add(unit);
                }
                else
                {
                    defenderUnits.Add(unit);
                }
            }
            // случайный порядок юнитов каждой стороны
            Shuffle(agressorUnits);
            Shuffle(defenderUnits);
            
            m_unitsBySide[(int)UnitSide.Agressor] = agressorUnits.ToArray();
            m_unitsBySide[(int)UnitSide.Defender] = defenderUnits.ToArray();
            m_autoAttackSide = UnitSide.Agressor;
            
            for (int i = 0; i < m_autoAttackIndices.Length; i++)
            {
                m_autoAttackIndices[i] = 0;    
            }
            
            m_autoAttackNumber = 0;
            m_autoAttackState = AutoAttackState.Idle;
            if (m_autoAttackTransition != null)
            {
                m_autoAttackTransition.Stop();
            }
        }

        /// <summary>
        /// Does list.Count random pair swaps. Lists with fewer than two items are left as they are.
        /// </summary>
        private static void Shuffle(IList list)
        {
            if (list == null || list.Count < 2) return;

            for (int i = 0; i < list.Count; i++)
            {
                int i1 = s_random.Next(0, list.Count);
                int i2 = s_random.Next(0, list.Count);
                object temp = list[i1];
                list[i1] = list[i2];
                list[i2] = temp;
            }
        }

        /// <summary>
        /// Called once per round Update while in AutoAttack. Returns Done only after
        /// AutoAttackCount turns, then resets counter and sub-state so the next round starts from
        /// Idle. Each side's cursor and the next side are kept, and after six alternations the next
        /// side is the agressor again.
        /// </summary>
        private StateStatus UpdateAutoAttack()
        {
            if (m_autoAttackNumber >= AutoAttackCount)
            {
                m_autoAttackNumber = 0;
                m_autoAttackState = AutoAttackState.Idle;
                m_autoAttackTransition.Stop();
                return StateStatus.Done;
            }

            StateStatus status = m_autoAttackTransition.Update();
            if (status != StateStatus.Done) return status;

            // Each case starts a transition and returns InProgress. This switch runs again on a
            // later call, once the view has finished the current sub-state.
            switch (m_autoAttackState)
            {
                case AutoAttackState.Idle:
                    m_autoAttackTransition.Start(AutoAttackState.AttackBegin);
                    return StateStatus.InProgress;
                case AutoAttackState.AttackBegin:
                    // The cursor wraps here rather than in NextTurn. With two units, a cursor of 2
                    // becomes 0 before the lookup.
                    if (m_autoAttackIndices[(int) m_autoAttackSide] >=
                        m_unitsBySide[(int) m_autoAttackSide].Length)
                    {
                        m_autoAttackIndices[(int) m_autoAttackSide] = 0;
                    }

                    int currentIndex = m_autoAttackIndices[(int) m_autoAttackSide];
                    var unit = m_unitsBySide[(int) m_autoAttackSide][currentIndex];
                    // A dead unit moves the cursor on with no transition and no counted turn. The
                    // next call retries AttackBegin on the following unit.
                    if (unit.IsDead)
                    {
                        m_autoAttackIndices[(int) m_autoAttackSide]++;
                        return StateStatus.InProgress;
                    }

                    // A stunned unit goes straight to NextTurn, so its turn is counted but no
                    // attack runs.
                    if (unit.HasCondition(UnitCondition.Stun))
                    {
                        m_autoAttackTransition.Start(AutoAttackState.NextTurn);
                        return StateStatus.InProgress;
                    }

                    m_autoAttackTransition.Start(AutoAttackState.Attack);
                    return StateStatus.InProgress;
                case AutoAttackState.Attack:
                    int currentIndex2 = m_autoAttackIndices[(int) m_autoAttackSide];
                    var unit2 = m_unitsBySide[(int) m_autoAttackSide][currentIndex2];
                    // The attack is issued through the owning hero, chosen by side, at the unit's
                    // current cell, so it follows any swap.
                    if (unit2.Side == UnitSide.Agressor)
                    {
                        HeroActions.GetAutoAbility(m_agressor, unit2.Cell.Position).Execute();
                    }
                    else
                    {
                        HeroActions.GetAutoAbility(m_defender, unit2.Cell.Position).Execute();
                    }
                    m_autoAttackTransition.Start(AutoAttackState.AttackEnd);
                    return StateStatus.InProgress;
                case AutoAttackState.AttackEnd:
                    m_autoAttackTransition.Start(AutoAttackState.ReflectionBegin);
                    return StateStatus.InProgress;
                case AutoAttackState.ReflectionBegin:
                    m_autoAttackTransition.Start(AutoAttackState.Reflection);
                    return StateStatus.InProgress;
                case AutoAttackState.Reflection:
                    m_agressor.ApplyReflectedEffects();
                    m_defender.ApplyReflectedEffects();
                    m_autoAttackTransition.Start(AutoAttackState.NextTurn);
                    return StateStatus.InProgress;
                case AutoAttackState.NextTurn:
                    // Advances the acting side's cursor, passes the turn to the other side and
                    // counts it. For example, the agressor cursor goes from 0 to 1 and the
                    // defender acts next.
                    m_autoAttackIndices[(int) m_autoAttackSide]++;
                    m_autoAttackSide = (m_autoAttackSide == UnitSide.Agressor) ? UnitSide.Defender : UnitSide.Agressor;
                    m_autoAttackNumber++;
                    m_autoAttackTransition.Start(AutoAttackState.AttackBegin);
                    return StateStatus.InProgress;
                default:
                    throw new NotImplementedException(String.Format("Case for {0} not implemented", m_autoAttackState));
            }
        }

        public int RoundNumber
        {
            get { return m_roundNumber; }
        }

        public bool PlayerUseAbility
        {
            get { return m_playerUseAbility; }
        }

        public bool IsActionQueueEmpty
        {
            get { return m_actionsQueue.Count == 0; }
        }

        public bool IsPlayerTurn
        {
            get { return m_state == RoundState.PlayerTurn; }
        }

        public bool AivsAi
        {
            get
            {
                return m_aiVsAi;
            }
            set
            {
                m_aiVsAi = value;
            }
        }

        public IBattlefield Battlefield
        {
            get { return m_battlefield; }
        }

        /// <summary>
        /// Only this private setter raises StateChanged, and only on a real change. Start and Stop
        /// write m_state directly and raise nothing.
        /// </summary>
        public RoundState State
        {
            get { return m_state; }
            private set
            {
                if (m_state == value) return;
                m_state = value;
                if(StateChanged != null)
                    StateChanged(m_state);
            }
        }

        public float StateTimeLeft
        {
            get { return m_view.StateTimeLeft; }
        }

        public ReadOnlyCollection<GlyphSpawnInfo> GlyphSpawnQueue
        {
            get { return m_glyphSpawnQueue.AsReadOnly(); }
        }

        /// <summary>
        /// Order matters here. Units get the SetNextGlyph hook, the glyph system is built over a
        /// read-only view of the current spawn queue, and auto-attack is set up. Then the view and
        /// both transitions are created, which Update needs. The first queue notification reports
        /// round 0, since m_roundNumber becomes 1 only at the end.
        /// </summary>
        public void Start(IHero agressor, IHero defender, IBattlefield battlefield)
        {
            if (m_state != RoundState.Idle)
                throw new ArgumentException(String.Format("Start RoundSystem failed. State = {0}. Required state: {1}", m_state, RoundState.Idle));
            
            m_agressor = agressor;
            m_defender = defender;
            m_battlefield = battlefield; 
            m_roundNumber = 0; 
            
            // set glyph event
            var units = m_battlefield.GetAllUnits();
            foreach (var unit in units)
            {
                if (unit == null)
                    continue;
                unit.SetNextGlyphEvent = this.SetNextGlyph;
            }

            // create glyph system
            m_glyphSystem = new GlyphSystem(battlefield, m_glyphGenerator, m_glyphSpawnQueue.AsReadOnly());
            m_glyphSystem.SpawQueueChangedEvent = this.OnGlyphSpawnQueueChanged;
        	OnGlyphSpawnQueueChanged();

            InitAutoAttack(battlefield);
        	m_view = BattleViewContainer.GetRoundSystem(this);
			m_roundTransition = new RoundTransition(this);
			m_autoAttackTransition = new AutoAttackTransition(this);
        	
        	m_playerUseAbility = false;
            var allUnits = m_battlefield.GetAllUnits(); // reset auto attack bonus damage
            foreach (var unit in allUnits)
            {
                unit.AutoAttackDamageBonus = 0;
            }
            
            m_roundNumber = 1;
        	m_state = RoundState.RoundBegin;
        }

        /// <summary>
        /// Only resets the state. Update then returns at once, and Start can run again.
        /// </summary>
        public void Stop()
        {
            m_state = RoundState.Idle;
        }

        /// <summary>
        /// Keeps the queue ordered by round number. The new entry goes before the first entry with
        /// the same or a later round, or at the end if every entry is earlier. With rounds [1, 3],
        /// adding 2 or 3 inserts at index 1, and adding 5 appends.
        /// </summary>
        public void SetGlyphInQueue(UnitRace race, UnitSide side, UnitPos? position, int roundNumber)
        {
            if (m_glyphSpawnQueue.Count == 0)
            {
                m_glyphSpawnQueue.Add(new GlyphSpawnInfo(race, side, position, roundNumber, false));
				OnGlyphSpawnQueueChanged();
            }
            else
            {
                for (int i = 0; i < m_glyphSpawnQueue.Count; i++)
                {
                    if (m_glyphSpawnQueue[i].RoundNumber == roundNumber)
                    {
                        m_glyphSpawnQueue.Insert(i, new GlyphSpawnInfo(race, side, position, roundNumber, false));
                        // After inserting into an occupied round, later entries of the same side
                        // get ToNextRound while each shares its predecessor's round. The loop
                        // stops at the first same-side entry whose round differs. Entries of the
                        // other side are skipped untouched.
                        for (int j = i + 1; j < m_glyphSpawnQueue.Count; j++)
                        {
                            if (m_glyphSpawnQueue[j].Side != side) continue;
                            if (m_glyphSpawnQueue[j - 1].RoundNumber == m_glyphSpawnQueue[j].RoundNumber)
                            {
                                m_glyphSpawnQueue[j].ToNextRound();
                            }
                            else
                            {
                                break;
                            }
                        }
						OnGlyphSpawnQueueChanged();
                        break;
                    }
                    if (m_glyphSpawnQueue[i].RoundNumber > roundNumber)
                    {
                        m_glyphSpawnQueue.Insert(i, new GlyphSpawnInfo(race, side, position, roundNumber, false));
						OnGlyphSpawnQueueChanged();
                        break;
                    }
                    if (m_glyphSpawnQueue[i].RoundNumber < roundNumber && i + 1 == m_glyphSpawnQueue.Count)
                    {
                        m_glyphSpawnQueue.Add(new GlyphSpawnInfo(race, side, position, roundNumber, false));
						OnGlyphSpawnQueueChanged();
                        break;
                    }
                }
            }
        }
        // Called when casting unit set glyph
        private void SetNextGlyph(IUnit caster, UnitRace glyphRace)
        {
            // The glyph is always scheduled for the next round with no fixed position, and
            // NextGlyphSetted reports that same round.
            SetGlyphInQueue(glyphRace, caster.Side, null, m_roundNumber + 1);

            if (this.NextGlyphSetted != null)
            {
                this.NextGlyphSetted(caster, glyphRace, m_roundNumber + 1);
            }
        }
        
        public List<GlyphSpawnInfo> ChangeGlyphSpawnQueue()
        {
            // Replaces the list object with a newly generated one and returns it, so the caller
            // holds the live list.
            m_glyphSpawnQueue = m_glyphGenerator.CreateSpawnQueue();
			OnGlyphSpawnQueueChanged();
            return m_glyphSpawnQueue;
        }

        public void AddActionToQueue(IHeroAction action)
        {
            // Null actions are dropped. The rest run in the order added, one at a time through
            // UpdateActionsQueue.
            if (action != null) m_actionsQueue.AddLast(action);
        }

        public void Update()
        {
            if (m_state == RoundState.Idle) return;

            // A pending transition is finished first. If it completes in this call, the switch
            // below runs on the new state right away; otherwise nothing more happens this call.
            // Most cases only start the next transition, so the state moves one step per finished
            // view step.
            var status = m_roundTransition.Update();
            if (status != StateStatus.Done) 
                return;

            switch (m_state)
            {
                case RoundState.RoundBegin:
			        if (m_autoAttack)
			        {
						m_roundTransition.Start(RoundState.AutoAttackBegin);
			        }
			        else
			        {
						m_roundTransition.Start(RoundState.DecisionBegin);
			        }
					break;
				case RoundState.AutoAttackBegin:						
					// Absorb shields are switched off for the auto-attack phase and switched back
					// on at AutoAttackToDecision.
					var units = m_battlefield.GetAliveUnits();
					foreach (var unit in units)
					{
                        unit.StatusManager.SetActive(BuffType.AbsorbShield, false);
					}
					m_roundTransition.Start(RoundState.AutoAttack);
					break;
			    case RoundState.AutoAttack:
			        // Stays in AutoAttack, calling the sub-machine on each Update, until it
			        // reports all turns done.
			        if (UpdateAutoAttack() == StateStatus.Done)
			        {
			            m_roundTransition.Start(RoundState.AutoAttackEnd);
			        }
			        break;
                case RoundState.AutoAttackEnd:
                    m_roundTransition.Start(RoundState.AutoAttackToDecision);
  				    break;
                case RoundState.AutoAttackToDecision:
		            {
			            m_roundTransition.Start(RoundState.DecisionBegin);
						var list = m_battlefield.GetAliveUnits();
			            foreach (var unit in list)
			            {
                            unit.StatusManager.SetActive(BuffType.AbsorbShield, true);
			            }

                        
                        // The bonus applies from the next round. With StartInRound 4, at round 3
                        // the check 3 + 1 >= 4 passes and the multiplier is 2 + 3 - 4 = 1. It then
                        // rises by one each round.
                        if (m_roundNumber + 1 >= BattleSettings.EtherStorm.StartInRound)
                        {
                            float autoAttackBonus = (2 + m_roundNumber - BattleSettings.EtherStorm.StartInRound) 
                                    * BattleSettings.EtherStorm.DamageBonusPerRound;
                            foreach (var unit in list)                
                                unit.AutoAttackDamageBonus = Math.Max(autoAttackBonus, 0);  // apply bonus damage(ether storm) from next round
                        }
		            }
				    break;
			    case RoundState.DecisionBegin:
                    // recharge heroes
                    m_agressor.Mana = BattleSettings.Mana.MaxValue;
                    m_defender.Mana = BattleSettings.Mana.MaxValue;

                    // activate glyphs for current rounds for tick at DecisionBegin
                    m_glyphSystem.Update(m_roundNumber);

                    var aliveUnits = m_battlefield.GetAliveUnits();
                    foreach (var unit in aliveUnits)
                    {		
                        // update elixir charge, especially Actived -> NotAvailable
                        if (unit.Charge == UnitChargeState.Actived)
                            unit.Charge = UnitChargeState.NotAvailable;
                                                                        
                        // slow dec charge on active effects
                        unit.StatusManager.Tick(BuffTickType.DecisionBegin);
                        unit.StatusManager.Tick(DebuffTickType.DecisionBegin);
                    }
                    
                    m_roundTransition.Start(RoundState.PlayerTurn);							
				    break;
				case RoundState.PlayerTurn:
			        // A timeout and a finished decision both move to PlayerTurnEnd and set
			        // agressor mana to MinValue once the view is done. Only a decision sets
			        // PlayerUseAbility.
			        if (m_view.IsStateTimeUp())
			        {
						m_roundTransition.Start(RoundState.PlayerTurnEnd
							, () => { m_agressor.Mana = BattleSettings.Mana.MinValue; });							
			        }
			        else if (IsPlayerMakeDecision())
			        {
						m_playerUseAbility = true;
						m_roundTransition.Start(RoundState.PlayerTurnEnd
							, () => m_agressor.Mana = BattleSettings.Mana.MinValue);								
			        }
					break;
			    case RoundState.PlayerTurnEnd:
						m_roundTransition.Start(RoundState.PlayerActions);								
			        break;
			    case RoundState.PlayerActions:
			        // Each Update advances only the head action. The phase ends once the queue is
			        // empty, which is immediate if nothing was queued.
			        UpdateActionsQueue();
					if (IsActionQueueEmpty)
					{
						m_roundTransition.Start(RoundState.PlayerActionsEnd);								
					}
					break;
				case RoundState.PlayerActionsEnd:
						m_roundTransition.Start(RoundState.PlayerReflectionBegin
							, () =>
								{
									// Runs after the view finishes PlayerActionsEnd. Only agressor
									// units tick their turn-end effects here; defenders tick at
									// AiActionsEnd.
									var list = m_battlefield.GetAliveUnits(UnitSide.Agressor);
									foreach (var unit in list)
									{
										unit.StatusManager.Tick(BuffTickType.PlayerTurnEnd);
										unit.StatusManager.Tick(DebuffTickType.PlayerTurnEnd);
									}
								});								
			        break;
				case RoundState.PlayerReflectionBegin:
						m_roundTransition.Start(RoundState.PlayerReflection
							, () => m_agressor.ApplyReflectedEffects());							
					break;
				case RoundState.PlayerReflection:
			        m_roundTransition.Start(RoundState.AiTurn);
					break;
				case RoundState.AiTurn:
			        // The AI turn has no timeout. It ends only when IsAiMakeDecision sees zero
			        // defender mana.
			        if (IsAiMakeDecision())
			        {
						m_roundTransition.Start(RoundState.AiTurnEnd
							, () => m_defender.Mana = BattleSettings.Mana.MinValue);							
			        }
			        break;
			    case RoundState.AiTurnEnd:
						m_roundTransition.Start(RoundState.AiActions);							
			        break;
			    case RoundState.AiActions:
			        UpdateActionsQueue();
					if (IsActionQueueEmpty)
					{
						m_roundTransition.Start(RoundState.AiActionsEnd);								
					}
					break;
				case RoundState.AiActionsEnd:
						m_roundTransition.Start(RoundState.AiReflectionBegin
							, () =>
								{
									var list = m_battlefield.GetAliveUnits(UnitSide.Defender);
									foreach (var unit in list)
									{
										unit.StatusManager.Tick(BuffTickType.PlayerTurnEnd);
										unit.StatusManager.Tick(DebuffTickType.PlayerTurnEnd);
									}
								});								
			        break;
				case RoundState.AiReflectionBegin:
						m_roundTransition.Start(RoundState.AiReflection
							, () => m_defender.ApplyReflectedEffects());							
					break;
				case RoundState.AiReflection:
			        m_roundTransition.Start(RoundState.DecisionEnd);
					break;
			    case RoundState.DecisionEnd:
					// Cleared before GlyphActivation, so PlayerUseAbility covers only the current
					// decision phase.
					m_playerUseAbility = false;
                    m_roundTransition.Start(RoundState.GlyphActivation, 
                        () =>
                            {
                                var unitsToTick = m_battlefield.GetAliveUnits();

                                    foreach (var unit in unitsToTick)
                                    {	
                                                                   
                                        // activate temporary effects
                                        unit.StatusManager.Tick(BuffTickType.DecisionEnd);
                                        unit.StatusManager.Tick(DebuffTickType.DecisionEnd);
                                    }
                            }
                    ); 
			        break;
			    case RoundState.GlyphActivation:
				        // Glyphs activate after the DecisionEnd ticks, agressor side first.
				        m_roundTransition.Start(RoundState.RoundEnd
						, () => 
							{
								// activate glyphs for current rounds  
								m_glyphSystem.ActivateGlyphs(UnitSide.Agressor);
								m_glyphSystem.ActivateGlyphs(UnitSide.Defender);
							});						
			        break;
			    case RoundState.RoundEnd:
			        // The round number rises only after the view finishes RoundEnd, so RoundBegin
			        // and every later step see the new round.
			        m_roundTransition.Start(RoundState.RoundBegin
						, () => m_roundNumber++);
					break;
				default:
			        throw new NotImplementedException(String.Format("Case for {0} not implemented", m_state));
			}
		}

        private void UpdateActionsQueue()
        {
            if (IsActionQueueEmpty) return;

            // Execute is called once, while the head action is not running yet. The action is
            // removed on the call where IsDone is true, which can be that same call, and later
            // actions wait until then.
            IHeroAction action = m_actionsQueue.First.Value;
            if (!action.IsRun)
            {
				action.Execute();
            }
            if (action.IsDone)
            {
                m_actionsQueue.Remove(action);
            }
        }

        /// <summary>
        /// Returns true once agressor mana is zero. In AI-vs-AI mode the agressor's AI may queue
        /// one action per call. Otherwise, when no agressor unit is both alive and unstunned, a
        /// skip action is queued and one mana spent per call. With mana 2, that takes two Updates
        /// and queues two skips.
        /// </summary>
        private bool IsPlayerMakeDecision()
		{
			if (m_agressor.Mana == 0)
			{
				return true;
			}
		    if (AivsAi)
		    {
				IHeroAction action = m_agressor.Ai.Process();
				if (action != null)
				{
					AddActionToQueue(action);
				}
		    }
            else
		    {
                bool units_have_no_action = true;
                var units = m_battlefield.GetAllUnits(UnitSide.Agressor);
                foreach (var unit in units)
                {
                    if (unit.IsDead) continue;

                    if (unit.HasCondition(UnitCondition.Stun)) continue;
                    
                    units_have_no_action = false;
                    break;
                }
                
                if (units_have_no_action)
                {
                    AddActionToQueue(HeroActions.GetSkipTurn(m_agressor));
                    m_agressor.Mana -= 1;
                }
		    }

			return m_agressor.Mana == 0;
        }

        private bool IsAiMakeDecision()
        {
            // The defender's turn ends only at zero mana, which is checked both before and after
            // asking the AI for an action.
            if (m_defender.Mana == 0)
            {
                return true;
            }
            
            IHeroAction action = m_defender.Ai.Process();
            if (action != null)
            {
                AddActionToQueue(action);
            }
            return m_defender.Mana == 0;
        }

        private void OnGlyphSpawnQueueChanged()
        {
            if (GlyphSpawnQueueChangedEvent != null)
            {
                // Sends a read-only view of the current list with the current round number. Start
                // also hands this method to the glyph system for its own queue changes.
                GlyphSpawnQueueChangedEvent(m_glyphSpawnQueue.AsReadOnly(), m_roundNumber);
            }
        }

        public void Dispose()
        {
            // The null check makes a second Dispose return at once.
            if (m_view == null) return;
            m_view.Dispose();
            m_view = null;
        }
    }
}
