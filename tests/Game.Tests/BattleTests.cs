using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Veltelix.BattleLogic;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Battles of units and abilities the tests make, with the assets the game loads made the way
    /// an asset file fills them: the settings as they are by default, the element table at 100
    /// percent but where a test sets it, the units and abilities in their storages. The views are
    /// the battle logic's own mocks.
    /// </summary>
    public class BattleTests
    {
        /// <summary>The storages as loaded from data that holds the items a test sets.</summary>
        private class TestUnitStorage : UnitStorage
        {
            public static List<UnitData> Pending = new List<UnitData>();
            public TestUnitStorage() { m_items.AddRange(Pending); }
        }

        private class TestAbilityStorage : AbilityStorage
        {
            public static List<AbilityData> Pending = new List<AbilityData>();
            public TestAbilityStorage() { m_items.AddRange(Pending); }
        }

        private const int Strike = 1, Stunning = 2, ShieldAllies = 3, Burst = 4, BonusStrike = 5;

        public BattleTests()
        {
            BattleViewContainer.Mock = true;
            DataLoader.Run(false);
            ScriptableObject.CreateInstance<BattleSettings>();
            ScriptableObject.CreateInstance<GameParamStorage>();
            ElementTable(UnitElement.Fire, UnitElement.Earth, 150);

            TestAbilityStorage.Pending = new List<AbilityData>
            {
                Ability(Strike, Action(ActionType.Damage, ActionSide.Enemy, ActionTarget.Default, "[atk]")),
                Ability(Stunning, Action(ActionType.ConditionAdd, ActionSide.Enemy, ActionTarget.Default, "0", (int)UnitCondition.Stun, 1)),
                Ability(ShieldAllies, Action(ActionType.ConditionAdd, ActionSide.Ally, ActionTarget.All, "3", (int)UnitCondition.Shield, 1)),
                Ability(Burst, Action(ActionType.Damage, ActionSide.Enemy, ActionTarget.All, "[atk] / 2")),
                Ability(BonusStrike, Action(ActionType.Damage, ActionSide.Enemy, ActionTarget.Default, "[atk^]")),
            };
            ScriptableObject.CreateInstance<TestAbilityStorage>();
        }

        private static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException(field);
        }

        /// <summary>Every element pair at 100 percent but weapon against armor.</summary>
        private static void ElementTable(UnitElement weapon, UnitElement armor, int percent)
        {
            var table = ScriptableObject.CreateInstance<UnitElementTable>();
            var rows = (Array)typeof(UnitElementTable).GetField("m_damageTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(table);
            foreach (UnitElement w in UnitElementTable.Values)
            {
                var values = new int[UnitElementTable.Values.Length];
                foreach (UnitElement a in UnitElementTable.Values)
                    values[UnitElementTable.GetElementIndex(a)] = w == weapon && a == armor ? percent : 100;
                Set(rows.GetValue(UnitElementTable.GetElementIndex(w)), "m_values", values);
            }
        }

        private static AbilityAction Action(ActionType type, ActionSide side, ActionTarget target, string expression, params int[] parameters)
        {
            var action = new AbilityAction();
            Set(action, "m_type", type);
            Set(action, "m_side", side);
            Set(action, "m_target", target);
            Set(action, "m_expression", expression);
            Set(action, "m_parameters", parameters);
            return action;
        }

        private static AbilityData Ability(int id, params AbilityAction[] actions)
        {
            var data = new AbilityData();
            Set(data, "m_id", id);
            Set(data, "m_actions", actions.ToList());
            return data;
        }

        private static UnitData Unit(int id, int attack, int health, int special = Strike,
                                     UnitRace race = UnitRace.Kinet, UnitElement element = UnitElement.Normal)
        {
            var data = new UnitData();
            Set(data, "m_id", id);
            Set(data, "m_attack", attack);
            Set(data, "m_health", health);
            Set(data, "m_abilities", new List<int> { Strike, special });
            Set(data, "m_race", race);
            Set(data, "m_element", element);
            Set(data, "m_maxLevel", 1);
            return data;
        }

        private static void Units(params UnitData[] units)
        {
            TestUnitStorage.Pending = units.ToList();
            ScriptableObject.CreateInstance<TestUnitStorage>();
        }

        private static HeroLogic Hero(UnitSide side, params int[] unitIds)
        {
            return new HeroLogic(side.ToString(), side, unitIds.Select(id => id == 0 ? null : new UnitLogic(id, 1)).ToArray());
        }

        /// <summary>Both heroes on a new battlefield, as a battle starts them.</summary>
        private static BattlefieldLogic Field(HeroLogic agressor, HeroLogic defender)
        {
            var field = new BattlefieldLogic();
            agressor.OnBattleStart(field);
            defender.OnBattleStart(field);
            return field;
        }

        private static void Auto(HeroLogic hero, UnitPos position)
        {
            hero.UseAutoAbility(position, r => { }, u => { });
        }

        private static void Special(HeroLogic hero, UnitPos position)
        {
            hero.UseSpecialAbility(position, r => { }, u => { });
        }

        [Fact]
        public void PlaysBattleFromFirstRoundToVictoryOfTheStrongerSide()
        {
            Units(Unit(10, 10, 60), Unit(20, 2, 30));
            var battle = new AutoBattle(Hero(UnitSide.Agressor, 10, 10, 10), Hero(UnitSide.Defender, 20, 20, 20));

            battle.Run();
            for (int i = 0; i < 100000 && !battle.IsDone; i++)
                battle.Update();

            Assert.True(battle.IsDone);
            Assert.False(battle.Defender.HasAliveUnits);
            Assert.Equal(3, battle.Agressor.AliveUnits.Count);
            Assert.IsType<BattleStartEventArgs>(battle.EventsArgs.First());
            Assert.Equal("Battle End: Agressor Win", battle.EventsArgs.Last().ToString());
        }

        /// <summary>
        /// Runs the round system as the arena does, AI on both sides, and hands each state it
        /// enters to onState until the given round ends or a side has no unit left alive.
        /// </summary>
        private static void PlayRounds(HeroLogic agressor, HeroLogic defender, List<GlyphSpawnInfo> glyphs, int rounds, Action<RoundSystem, RoundState> onState)
        {
            var field = Field(agressor, defender);
            var roundSystem = new RoundSystem(new GlyphGenerator(), glyphs);
            roundSystem.AivsAi = true;
            roundSystem.StateChanged += state => onState(roundSystem, state);
            roundSystem.Start(agressor, defender, field);
            for (int i = 0; i < 100000 && agressor.HasAliveUnits && defender.HasAliveUnits; i++)
            {
                if (roundSystem.RoundNumber > rounds)
                    break;
                roundSystem.Update();
            }
            Assert.True(roundSystem.RoundNumber > rounds, "the rounds were not played");
        }

        [Fact]
        public void DamageIsTheAttackScaledByTheElementTableAndAutoAttacksTakeTheEtherStormBonus()
        {
            Units(Unit(1, 10, 100), Unit(2, 10, 100, element: UnitElement.Fire),
                  Unit(3, 10, 1000, element: UnitElement.Earth), Unit(4, 10, 1000));
            var agressor = Hero(UnitSide.Agressor, 1, 2, 2);
            var defender = Hero(UnitSide.Defender, 4, 3, 4);
            Field(agressor, defender);
            UnitLogic left = defender.GetUnit(UnitPos.Left), earth = defender.GetUnit(UnitPos.Center), right = defender.GetUnit(UnitPos.Right);

            // Each unit strikes the enemy in its own lane: Normal against Normal and Fire against
            // Normal at the table's 100 percent, Fire against Earth at its 150.
            Auto(agressor, UnitPos.Left);
            Auto(agressor, UnitPos.Center);
            Auto(agressor, UnitPos.Right);
            Assert.Equal(990, left.Health);
            Assert.Equal(985, earth.Health);
            Assert.Equal(990, right.Health);

            // The storm bonus is a share of the base attack, added to auto attacks only.
            agressor.GetUnit(UnitPos.Center).AutoAttackDamageBonus = 0.5f;
            Auto(agressor, UnitPos.Center);
            Assert.Equal(985 - 20, earth.Health);
            Special(agressor, UnitPos.Center);
            Assert.Equal(985 - 20 - 15, earth.Health);
        }

        [Fact]
        public void DefaultTargetIsTheEnemyInTheCastersLaneThenTheNearestAndAProvokerDrawsIt()
        {
            Units(Unit(1, 10, 100), Unit(2, 1, 1000));
            var agressor = Hero(UnitSide.Agressor, 1, 1, 1);
            var defender = Hero(UnitSide.Defender, 2, 2, 2);
            Field(agressor, defender);
            UnitLogic left = defender.GetUnit(UnitPos.Left), center = defender.GetUnit(UnitPos.Center), right = defender.GetUnit(UnitPos.Right);

            Auto(agressor, UnitPos.Right);
            Assert.Equal(new[] { 1000, 1000, 990 }, new[] { left.Health, center.Health, right.Health });

            // With the lane empty, the centre comes before the far side.
            right.Damage(new Damage(null, right, AbilityType.Auto) { [UnitElement.Normal] = 990 });
            Assert.True(right.IsDead);
            Auto(agressor, UnitPos.Right);
            Assert.Equal(new[] { 1000, 990 }, new[] { left.Health, center.Health });

            // A taunting enemy takes the blow whatever the lane.
            left.StatusManager.Add(new Provocation(2));
            Auto(agressor, UnitPos.Center);
            Assert.Equal(new[] { 990, 990 }, new[] { left.Health, center.Health });
        }

        [Fact]
        public void StunnedUnitLosesItsSidesTurnAndTheStunEndsWithThatTurn()
        {
            Units(Unit(1, 1, 1000, special: Stunning), Unit(2, 1, 1000));
            var agressor = Hero(UnitSide.Agressor, 1);
            var defender = Hero(UnitSide.Defender, 2);
            UnitLogic stunned = null;
            var stunAt = new List<RoundState>();
            var defenderActions = new List<HeroActionType>();

            PlayRounds(agressor, defender, new List<GlyphSpawnInfo>(), 2, (rounds, state) =>
            {
                stunned = defender.GetUnit(UnitPos.Left);
                if (stunned.HasCondition(UnitCondition.Stun))
                    stunAt.Add(state);
                if (state == RoundState.AiTurn && rounds.RoundNumber == 1)
                {
                    // The defender's AI, left with a stunned unit alone, can only pass.
                    defender.Mana = 1;
                    defenderActions.Add(defender.Ai.Process().ActionType);
                    defender.Mana = 1;
                }
            });

            Assert.Equal(new[] { HeroActionType.SkipTurn }, defenderActions);
            // Each round: stunned from the aggressor's actions until the defender's turn is over,
            // the states being seen as they are entered, before the step that ends the turn.
            var round = new[]
            {
                RoundState.PlayerActionsEnd, RoundState.PlayerReflectionBegin, RoundState.PlayerReflection,
                RoundState.AiTurn, RoundState.AiTurnEnd, RoundState.AiActions, RoundState.AiActionsEnd,
                RoundState.AiReflectionBegin,
            };
            Assert.Equal(round.Concat(round), stunAt);
        }

        [Fact]
        public void GlyphOfTheUnitsRaceChargesItAndAnotherRaceHealsIt()
        {
            Units(Unit(1, 10, 100, race: UnitRace.Kinet), Unit(2, 1, 1000, race: UnitRace.Vital));
            var agressor = Hero(UnitSide.Agressor, 1);
            var defender = Hero(UnitSide.Defender, 2);
            var glyphs = new List<GlyphSpawnInfo>
            {
                new GlyphSpawnInfo(UnitRace.Kinet, UnitSide.Agressor, UnitPos.Left, 1, false),
                new GlyphSpawnInfo(UnitRace.Kinet, UnitSide.Defender, UnitPos.Left, 1, false),
            };
            var seen = new List<string>();

            PlayRounds(agressor, defender, glyphs, 1, (rounds, state) =>
            {
                UnitLogic a = agressor.GetUnit(UnitPos.Left), d = defender.GetUnit(UnitPos.Left);
                if (state == RoundState.PlayerTurn)
                    seen.Add("turn: glyphs " + a.Cell.HasGlyph + " " + d.Cell.HasGlyph + ", charge " + a.Charge + ", wounded " + (d.Health < d.MaxHealth));
                if (state == RoundState.RoundBegin)
                    seen.Add("end: glyphs " + a.Cell.HasGlyph + " " + d.Cell.HasGlyph + ", charge " + a.Charge + ", wounded " + (d.Health < d.MaxHealth));
            });

            Assert.Equal(new[]
            {
                "turn: glyphs True True, charge NotAvailable, wounded True",
                "end: glyphs False False, charge Available, wounded False",
            }, seen);
        }

        [Fact]
        public void AiSpendsItsManaOnTheUnitWhoseChargeIsReady()
        {
            Units(Unit(1, 10, 100), Unit(2, 1, 1000));
            var agressor = Hero(UnitSide.Agressor, 1, 1, 1);
            var defender = Hero(UnitSide.Defender, 2, 2, 2);
            Field(agressor, defender);
            UnitLogic charged = agressor.GetUnit(UnitPos.Right);
            charged.Charge = UnitChargeState.Available;

            for (int i = 0; i < 10; i++)
            {
                agressor.Mana = 1;
                IHeroAction action = agressor.Ai.Process();
                Assert.Equal(0, agressor.Mana);
                Assert.Equal(HeroActionType.SpecialAbility, action.ActionType);
                action.Execute();
                // The special came from the charged unit, whose charge it used up.
                Assert.Equal(UnitChargeState.Actived, charged.Charge);
                Assert.All(agressor.AllUnits.Where(u => u != charged), u => Assert.Equal(UnitChargeState.NotAvailable, u.Charge));
                charged.Charge = UnitChargeState.Available;
            }

            // Without mana it does nothing.
            Assert.Null(agressor.Ai.Process());
        }

        [Fact]
        public void AnAreaAbilityHitsEveryEnemyForItsExpressionAndAShieldOnEveryAllyAbsorbsItsPowerFirst()
        {
            Units(Unit(1, 10, 100, special: Burst), Unit(2, 1, 100, special: ShieldAllies));
            var agressor = Hero(UnitSide.Agressor, 1, 1, 1);
            var defender = Hero(UnitSide.Defender, 2, 2, 2);
            Field(agressor, defender);

            // Half the caster's attack to each of the three enemies, whatever its lane.
            Special(agressor, UnitPos.Left);
            Assert.All(defender.AllUnits, u => Assert.Equal(95, u.Health));

            // The shield goes to every ally, the caster too, and takes the first 3 of the next blow.
            Special(defender, UnitPos.Center);
            Assert.All(defender.AllUnits, u => Assert.True(u.HasCondition(UnitCondition.Shield)));
            Special(agressor, UnitPos.Left);
            Assert.All(defender.AllUnits, u => Assert.Equal(93, u.Health));
        }

        [Fact]
        public void AnAbilityOfTheAttackBonusDealsTheCastersBonus()
        {
            Units(Unit(1, 10, 100, special: BonusStrike), Unit(2, 1, 100));
            var agressor = Hero(UnitSide.Agressor, 1);
            var defender = Hero(UnitSide.Defender, 2);
            Field(agressor, defender);
            agressor.GetUnit(UnitPos.Left).AttackBonus = 4;

            Special(agressor, UnitPos.Left);
            Assert.Equal(96, defender.GetUnit(UnitPos.Left).Health);
        }

        private class TestPassiveStorage : PassiveAbilityStorage
        {
            public static List<PassiveAbilityData> Pending = new List<PassiveAbilityData>();
            public TestPassiveStorage() { m_items.AddRange(Pending); }
        }

        /// <summary>
        /// A passive that strikes back at the cells its event names (as the arena passes an enemy's ability
        /// event's caster) hits the named enemy alone.
        /// </summary>
        [Fact]
        public void APassiveOnTheEventsTargetsHitsTheCellsTheEventNames()
        {
            Units(Unit(1, 10, 100), Unit(2, 1, 100));
            var passive = new PassiveAbilityData();
            Set(passive, "m_id", 7);
            Set(passive, "m_actions", new List<AbilityAction> { Action(ActionType.Damage, ActionSide.Enemy, ActionTarget.Predefined, "[atk]") });
            TestPassiveStorage.Pending = new List<PassiveAbilityData> { passive };
            ScriptableObject.CreateInstance<TestPassiveStorage>();
            Veltelix.Battle.Unit View(int id, UnitSide side, UnitPos pos) => new Veltelix.Battle.Unit(UnitInstance.CreateNotForCollection(id, 1, UnitVariation.Common), side, pos);
            var agressor = new HeroLogic("a", UnitSide.Agressor, View(1, UnitSide.Agressor, UnitPos.Left));
            var defender = new HeroLogic("d", UnitSide.Defender, View(2, UnitSide.Defender, UnitPos.Left), View(2, UnitSide.Defender, UnitPos.Center));
            var field = Field(agressor, defender);

            Veltelix.Battle.AbilityProcessor.ProcessPassive((Veltelix.Battle.Unit)agressor.GetUnit(UnitPos.Left), new PassiveAbility(7),
                field.GetAllCells(), new List<ICell> { defender.GetUnit(UnitPos.Center).Cell }, field.GetAllCells());

            Assert.Equal(new[] { 100, 90 }, defender.AllUnits.Select(u => u.Health));
        }

        /// <summary>
        /// A new player's PvP enemy, from the shipped data, as Battle.EnterArenaPvP makes it before more units are
        /// unlocked: the first mission's generator of the unlocked units marked Include, an army of three of them.
        /// </summary>
        [Fact]
        public void ANewPlayersEnemyIsThreeDifferentUnlockedUnitsOfTheShippedData()
        {
            WithShippedData(() =>
            {
                var army = SharedTypes.ArmyGenerator.createGeneratorForMissionOnlyInitialPack(GameMission.Get(1)).getArmyInstByEffect(0);

                Assert.Equal(3, army.Select(u => u.UnitId).Distinct().Count());
                Assert.All(army, u => Assert.True(UnitStorage.GetPrefabConfig(u.UnitData.Prefab).Include));
            });
        }

        /// <summary>
        /// A dungeon's or portal's enemy when no other player's army is streamed (LocalApvpPool.GetGeneratedArmy):
        /// the nearest mission's generator of its unlock and drop lists, in the shipped data the first
        /// episode's three units.
        /// </summary>
        [Fact]
        public void AGeneratedEnemyIsDrawnFromTheMissionsUnlockAndDropListsOfTheShippedData()
        {
            WithShippedData(() =>
            {
                var army = LocalApvpPool.GetGeneratedArmy(0, 1).deck;

                Assert.NotEmpty(army);
                Assert.All(army, u => Assert.Contains(u.UnitId, new[] { 1, 2, 3 }));
            });
        }

        /// <summary>
        /// Mission 2's boss in the shipped data against what mission 1 leaves a player: three of the starting creatures,
        /// of level 1, the first with the passive ability the won mission gives. Fought AI against AI (the fight is
        /// drawn at random), the player wins nearly every time (the boss of level 4 with two guards of level 3 won
        /// nearly every fight).
        /// </summary>
        [Fact]
        public void TheSecondMissionsBossLosesToTheCreaturesTheFirstMissionLeaves()
        {
            WithShippedData(() =>
            {
                BossData boss = BossData.Get(GameMission.Get(2).bossId);
                int wins = 0;
                for (int fight = 0; fight < 50; fight++)
                {
                    var units = GameParamStorage.unitDeckParam.initialUnits.Take(3)
                        .Select(u => UnitInstance.CreateNotForCollection(u.unitId, u.level, UnitVariation.Common)).ToList();
                    units[0].SetMetagameAbility(new PassiveAbility(1));
                    if (AutoBattle.GetWinner(new HeroLogic("player", UnitSide.Agressor, units.Select(u => new UnitLogic(u)).ToArray()), boss) == UnitSide.Agressor)
                        wins++;
                }
                Assert.True(wins >= 45, wins + " wins of 50");
            });
        }

        /// <summary>
        /// A unit whose prefab has no skin (as one that Unit gives its behaviour) goes back to the default mode, as a
        /// disposed battle unit does, with no exception.
        /// </summary>
        [Fact]
        public void AUnitWithNoSkinGoesBackToTheDefaultMode()
        {
            GameObject unit = new GameObject("unit");
            unit.AddComponent<UnitEffectAnchor>();
            UnitBehaviour behaviour = unit.AddComponent<UnitBehaviour>();
            behaviour.Mode = UnitBehaviour.ModeType.Battle;

            behaviour.Mode = UnitBehaviour.ModeType.Default;

            Assert.Equal(UnitBehaviour.ModeType.Default, behaviour.Mode);
            UnityEngine.Object.DestroyImmediate(unit);
        }

        private static void WithShippedData(Action test)
        {
            // The built-in data, which the server's data bundle is made from: no bundle another test loaded.
            FieldInfo manager = typeof(Logic.GameDataManager).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic);
            object bundleManager = manager.GetValue(null);
            manager.SetValue(null, null);
            string resources = Engine.ResourcesPath;
            string folder = AppContext.BaseDirectory;
            while (!System.IO.File.Exists(System.IO.Path.Combine(folder, "Game.sln")))
                folder = System.IO.Path.GetDirectoryName(folder);
            Engine.ResourcesPath = System.IO.Path.Combine(folder, "data", "Resources");
            try
            {
                // A loaded asset is enabled once: the shipped storages another test replaced are let go, so that they load and enable again.
                Resources.UnloadUnusedAssets();
                DataLoader.Run(true);
                test();
            }
            finally
            {
                Engine.ResourcesPath = resources;
                manager.SetValue(null, bundleManager);
            }
        }
    }
}
