/*
 * Builds a flat string-to-string map of analytics event parameters through chained calls. Each Add
 * method writes one or more fixed keys into the private dictionary and returns the same instance,
 * so calls can be strung together and the result read with Get. Values come either from arguments
 * or from global game state (user stats, current mission, battle, arena info). Most methods that
 * read state leave their key out when that state is not loaded. Nested values such as creatures
 * and zones are hand-formatted JSON-like text stored inside string values. Calls that target the
 * same key overwrite one another, so the last one wins.
 */
namespace EVDEFEN.Kontagent {

    using System.Collections.Generic;
    using Veltelix.BattleLogic;

    public class JsonData {

        /// <summary>
        /// Holds every parameter added so far; each method uses fixed key names, and assigning an
        /// existing key replaces its old value.
        /// </summary>
        private readonly Dictionary<string, string> m_data = new Dictionary<string, string>();

        public JsonData() {}

        /// <summary>
        /// Returns the live dictionary, not a copy, so later Add calls on this instance change what
        /// the caller already holds.
        /// </summary>
        public Dictionary<string, string> Get() {
            return m_data;
        }

        /// <summary>
        /// Always writes missionCode, even without loaded stats; in that case both indices stay 0
        /// and the code is "0". Indices are stored zero-based and shifted by one here, so a value
        /// of 0 after the shift means the stored index was -1.
        /// </summary>
        public JsonData AddMissionCode() {
            var episodeIndex = 0;
            var mainMissionIndex = 0;
            var missionName = string.Empty;

            // Stats must have a working copy and a mission must be selected before any mission
            // index is read.
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null && UserData.CurrentMission != null) {
                episodeIndex = UserData.CurrentMission.episodeIndex + 1;
                mainMissionIndex = UserData.CurrentMission.mainMissionIndex + 1;

                // An event mission whose stored episode index is -1 is coded by its id, e.g. id 7
                // gives "e7".
                if (episodeIndex == 0 && UserData.CurrentMission.episode.type == GameEpisode.Type.Event) {
                    missionName = string.Format("e{0}", UserData.CurrentMission.Id);
                }
                else if (mainMissionIndex == 0 && UserData.CurrentMission.previousMission != null) {
                    missionName = string.Format("{0}s", 100 * episodeIndex + UserData.CurrentMission.previousMission.mainMissionIndex + 1);
                }
            }

            // The default code is 100 per episode plus the main index, both one-based: stored
            // indices 1 and 3 give 100*2+4 = "204".
            m_data["missionCode"] = !string.IsNullOrEmpty(missionName) ? missionName : (100 * episodeIndex + mainMissionIndex).ToString();

            return this;
        }

        public JsonData AddGrindNumber() {
            // Like the other stats readers, this leaves the key out when stats are not loaded,
            // rather than writing a default.
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null) {
                // Reports the next location, so 5 finished locations give "6".
                m_data["grindNumber"] = (UserData.Stats.LocationsDone + 1).ToString();
            }

            return this;
        }

        // total mission number
        public JsonData AddMissionTotalNumber() {
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null) {
                // The position is one-based: if the current mission is the third entry in
                // mainMissions the value is 3. If no entry matches, the loop runs to the end and
                // the value is the entry count plus one.
                var index = 1;

                foreach (var mainMission in GameParamStorage.mainMissions) {
                    if (mainMission.Id == UserData.Stats.CurrentMissionId) {
                        break;
                    }

                    index++;
                }

                m_data["missionTotalNumber"] = index.ToString();
            }

            return this;
        }

        public JsonData AddDebugRestarts() {
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null) {
                m_data["debugRestarts"] = UserData.Stats.DebugRestarts.ToString();
            }

            return this;
        }

        public JsonData AddIsCheatsOn() {
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null) {
                // bool.ToString gives "True" or "False", unlike AddResult, which writes "1" or
                // "0".
                m_data["isCheatsOn"] = UserData.Stats.Cheater.ToString();
            }

            return this;
        }

        public JsonData AddTutorialStage(string stage) {
            m_data["tutorialStage"] = stage;

            return this;
        }

        public JsonData AddGold() {
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null) {
                m_data["goldTotal"] = UserData.Stats.Gold.ToString();
            }

            return this;
        }

        public JsonData AddEther() {
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null) {
                m_data["aetherTotal"] = UserData.Stats.Ether.ToString();
            }

            return this;
        }

        public JsonData AddFriendsPoint() {
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null) {
                m_data["fpTotal"] = UserData.Stats.FriendPoints.ToString();
            }

            return this;
        }

        public JsonData AddCreaturesCount() {
            if (DataSync.UnitCollection.HasWorkingCopy && UserData.UnitCollection != null) {
                // Checks the unit collection's own sync flag, not the stats flag that the other
                // state readers use.
                m_data["creaturesTotal"] = UserData.UnitCollection.Count.ToString();
            }

            return this;
        }

        public JsonData AddPresetId() {
            if (DataSync.UserStats.HasWorkingCopy && UserData.Stats != null && UserData.CurrentMission != null) {
                m_data["presetId"] = UserData.CurrentMission.Id.ToString();
            }

            return this;
        }

        public JsonData AddResult(bool positive) {
            // Encoded as "1" or "0" rather than True/False.
            m_data["result"] = positive ? "1" : "0";

            return this;
        }

        public JsonData AddGoldCost(int cost) {
            m_data["goldCost"] = cost.ToString();

            return this;
        }

        public JsonData AddEtherCost(int cost) {
            m_data["aetherCost"] = cost.ToString();

            return this;
        }

        public JsonData AddHeartCost(int cost) {
            m_data["heartCost"] = cost.ToString();

            return this;
        }

        public JsonData AddCrystalsCost(int cost) {
            m_data["crystalsCost"] = cost.ToString();

            return this;
        }

        public JsonData AddEtherWindCost(int cost) {
            m_data["etherWindCost"] = cost.ToString();

            return this;
        }

        /// <summary>
        /// Lists the terrain of the block's four cells in the order p00, p01, p10, p11, separated
        /// by commas.
        /// </summary>
        public JsonData AddCurrentBlockType(WorldGridLogic.WorldBlock block) {
            m_data["currentBlockType"] = string.Format("{0}, {1}, {2}, {3}",
                                                       block.p00.Terrain,
                                                       block.p01.Terrain,
                                                       block.p10.Terrain,
                                                       block.p11.Terrain);

            return this;
        }

        /// <summary>
        /// Same four-cell format as AddCurrentBlockType, written under nextBlockType.
        /// </summary>
        public JsonData AddNextBlockType(WorldGridLogic.WorldBlock block) {
            m_data["nextBlockType"] = string.Format("{0}, {1}, {2}, {3}",
                                                    block.p00.Terrain,
                                                    block.p01.Terrain,
                                                    block.p10.Terrain,
                                                    block.p11.Terrain);

            return this;
        }

        /// <summary>
        /// Writes the same "zones" key as AddZones, in the same per-zone format including the
        /// trailing comma and space, so each call overwrites the other.
        /// </summary>
        public JsonData AddZone(WorldGridSharedTypes.ZoneInfo zoneInfo) {
            m_data["zones"] = string.Format("{{ {0}, {1} }}, ", zoneInfo.Terrain, zoneInfo.Size);

            return this;
        }

        public JsonData AddZones(IList<WorldGridSharedTypes.ZoneInfo> zonesInfo) {
            var zones = string.Empty;

            // Appends one "{ terrain, size }, " chunk per zone; an empty list stores an empty
            // string.
            foreach (var zoneInfo in zonesInfo) {
                zones += string.Format("{{ {0}, {1} }}, ", zoneInfo.Terrain, zoneInfo.Size);
            }

            m_data["zones"] = zones;

            return this;
        }

        public JsonData AddZoneSize(int size) {
            m_data["zoneSize"] = size.ToString();

            return this;
        }

        public JsonData AddPlacingType(bool dragAndDrop) {
            m_data["placingType"] = dragAndDrop ? "drag" : "click";

            return this;
        }

        public JsonData AddCreature(UnitInstance creature) {
            // A null creature stores an empty string rather than leaving the key out.
            m_data["creature"] = creature == null ? string.Empty : FormatCreature(creature.UnitId, creature.Level, creature.UnitData.Rarity, creature.IsEther);

            return this;
        }

        /// <summary>
        /// Shares the "creature" key with both AddCreature overloads, so whichever is called last
        /// wins.
        /// </summary>
        public JsonData AddCreatures(List<UnitInstance> creatures) {
            var creaturesData = string.Empty;

            var unitsCount = 0;

            foreach (var creature in creatures) {
                // Null entries are skipped and do not count toward the bracket rule below.
                if (creature == null) {
                    continue;
                }

                unitsCount++;

                if (unitsCount > 1) {
                    creaturesData += ", ";
                }

                creaturesData += FormatCreature(creature.UnitId, creature.Level, creature.UnitData.Rarity, creature.IsEther);
            }

            // One creature stays a bare object and two or more are wrapped as "[ {..}, {..} ]";
            // with no non-null creatures the value is an empty string.
            if (unitsCount > 1) {
                creaturesData = "[ " + creaturesData + " ]";
            }

            m_data["creature"] = creaturesData;

            return this;
        }

        public JsonData AddKilledCreature(UnitInstance creature) {
            m_data["killedCreature"] = creature == null ? string.Empty : FormatCreature(creature.UnitId, creature.Level, creature.UnitData.Rarity, creature.IsEther);

            return this;
        }

        public JsonData AddCreature(int id, int level, Veltelix.Battle.UnitRarity rarity, bool isEther) {
            m_data["creature"] = FormatCreature(id, level, rarity, isEther);

            return this;
        }

        public JsonData AddGoldReward(int rewardValue) {
            m_data["goldReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddEtherReward(int rewardValue) {
            m_data["aetherReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddWindReward(int rewardValue) {
            m_data["windReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddCrystalReward(int rewardValue) {
            m_data["crystalReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddPassiveAbilityReward(PassiveAbility passiveAbility) {
            if (passiveAbility != null) {
                // A null ability leaves the key out, whereas AddCreature stores an empty string
                // for null.
                m_data["passiveAbilityReward"] = FormatPassiveAbility(passiveAbility.Id, passiveAbility.Level);
            }

            return this;
        }

        public JsonData AddCreaturesReward(IEnumerable<Veltelix.Battle.BattleReward.Unit> units) {
            var data = string.Empty;
            var index = 0;

            foreach (var unit in units) {
                // A unit id with no UnitData falls back to Common rarity instead of failing.
                var unitData = UnitData.Get(unit.Id);

                var rarity = Veltelix.Battle.UnitRarity.Common;

                if (unitData != null) {
                    rarity = unitData.Rarity;
                }

                if (index > 0) {
                    data += ", ";
                }

                data += FormatCreature(unit.Id, unit.Level, rarity, unit.IsEther);
                ++index;
            }

            // Same bracket rule as AddCreatures: only two or more units get brackets.
            if (index > 1) {
                data = "[ " + data + " ]";
            }

            m_data["creaturesReward"] = data;

            return this;
        }

        public JsonData AddFriendPointReward(int rewardValue) {
            m_data["fpReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddHeartReward(int rewardValue) {
            m_data["heartReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddCrystalsReward(int rewardValue) {
            m_data["crystalsReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddEtherWindReward(int rewardValue) {
            m_data["etherWindReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddJokerReward(int rewardValue) {
            m_data["jokerReward"] = rewardValue.ToString();

            return this;
        }

        public JsonData AddFriendPointCost(int value) {
            m_data["fpCost"] = value.ToString();

            return this;
        }

        public JsonData AddRealCost(int value) {
            m_data["realCost"] = value.ToString();

            return this;
        }

        public JsonData AddGoodsId(int goodsId) {
            m_data["shopId"] = goodsId.ToString();

            return this;
        }

        public JsonData AddFirstBuy(bool firstBuy) {
            m_data["isFirstBuy"] = firstBuy.ToString();

            return this;
        }

        public JsonData AddFusionCoefficient(float coefficient) {
            // One decimal place, e.g. 1.5 gives "1.5 " with a trailing space.
            m_data["fusionCoefficient"] = string.Format("{0:F1} ", coefficient);

            return this;
        }

        public JsonData AddFusionBase(UnitInstance baseUnit) {
            m_data["fusionBase"] = baseUnit == null ? string.Empty : FormatCreature(baseUnit.UnitId, baseUnit.Level, baseUnit.UnitData.Rarity, baseUnit.IsEther);

            return this;
        }

        public JsonData AddFusionExperience(int expValue) {
            m_data["fusionExperience"] = expValue.ToString();

            return this;
        }

        public JsonData AddFusionCost(int fusionCost) {
            m_data["fusionCost"] = fusionCost.ToString();

            return this;
        }

        public JsonData AddFusionExcellentOffer(bool isExcellentOffer) {
            m_data["excellentFusion"] = isExcellentOffer.ToString();

            return this;
        }

        public JsonData AddEnemyRating() {
            // The bounds check keeps an out-of-range defender index from throwing; the key is then
            // left out.
            if (Battle.DefenderIndx < Battle.Defenders.Count && Battle.DefenderIndx >= 0) {
                var defender = Battle.Defenders[Battle.DefenderIndx];
                m_data["currentOpponentRating"] = defender.Effect.ToString();
            }

            return this;
        }

        public JsonData AddNextEnemyRating(int rating) {
            m_data["nextOpponentRating"] = rating.ToString();

            return this;
        }

        public JsonData AddPlayerRating() {
            if (Battle.Agressor != null) {
                m_data["playerRating"] = Battle.Agressor.Effect.ToString();
            }

            return this;
        }

        public JsonData AddBattleType() {
            var battleType = string.Empty;

            if (Battle.Type == Veltelix.Battle.BattleType.PvP) {
                // A PvP battle with no current chest is reported as farm, otherwise as strike;
                // battle types without an entry here fall back to their enum name.
                battleType = Battle.CurrentChest == null ? "farm" : "strike";
            }
            else if (Battle.Type == Veltelix.Battle.BattleType.Boss) {
                battleType = "boss";
            }
            else if (Battle.Type == Veltelix.Battle.BattleType.RatingPvP) {
                battleType = "arena";
            }
            else if (Battle.Type == Veltelix.Battle.BattleType.PortalPvP) {
                battleType = "portal";
            }
            else if (Battle.Type == Veltelix.Battle.BattleType.Dungeon) {
                battleType = "dungeon";
            }
            else {
                battleType = Battle.Type.ToString();
            }

            m_data["battleType"] = battleType;

            return this;
        }

        public JsonData AddChestType() {
            var chestType = string.Empty;

            // Same mapping as AddBattleType, written under chestType.
            if (Battle.Type == Veltelix.Battle.BattleType.PvP) {
                chestType = Battle.CurrentChest == null ? "farm" : "strike";
            }
            else if (Battle.Type == Veltelix.Battle.BattleType.Boss) {
                chestType = "boss";
            }
            else if (Battle.Type == Veltelix.Battle.BattleType.RatingPvP) {
                chestType = "arena";
            }
            else if (Battle.Type == Veltelix.Battle.BattleType.PortalPvP) {
                chestType = "portal";
            }
            else if (Battle.Type == Veltelix.Battle.BattleType.Dungeon) {
                chestType = "dungeon";
            }
            else {
                chestType = Battle.Type.ToString();
            }

            m_data["chestType"] = chestType;

            return this;
        }

        public JsonData AddLeague() {
            // Only arena (RatingPvP) battles get a league; the zero-based league id is shifted to
            // one-based.
            if (Battle.Type == Veltelix.Battle.BattleType.RatingPvP && Logic.ArenaPvPManager.arenaInfo != null) {
                m_data["league"] = (Logic.ArenaPvPManager.arenaInfo.playerLeagueId + 1).ToString();
            }

            return this;
        }

        public JsonData AddLeaguePosition() {
            if (Logic.ArenaPvPManager.arenaInfo != null) {
                // Both positions are zero-based in arenaInfo, so first place reports "1".
                m_data["leaguePlaceLocal"] = (Logic.ArenaPvPManager.arenaInfo.playerLocalPosition + 1).ToString();
                m_data["leaguePlaceGlobal"] = (Logic.ArenaPvPManager.arenaInfo.playerGlobalPosition + 1).ToString();
            }

            return this;
        }

        public JsonData AddSeasonNumber() {
            if (Logic.ArenaPvPManager.arenaInfo != null && Logic.ArenaPvPManager.arenaInfo.arenaInfo != null) {
                // seasonNum is zero-based, so the first season reports "1"; AddArenaCycle shifts
                // pickNum the same way.
                m_data["seasonNumber"] = (Logic.ArenaPvPManager.arenaInfo.arenaInfo.seasonNum + 1).ToString();
            }

            return this;
        }

        public JsonData AddArenaCycle() {
            if (Logic.ArenaPvPManager.arenaInfo != null && Logic.ArenaPvPManager.arenaInfo.arenaInfo != null) {
                m_data["arenaCycle"] = (Logic.ArenaPvPManager.arenaInfo.arenaInfo.pickNum + 1).ToString();
            }

            return this;
        }

        public JsonData AddArenaPointsReward(int value) {
            m_data["arenaPointsReward"] = value.ToString();

            return this;
        }

        public JsonData AddArenaTotalPoints(int value) {
            m_data["arenaTotalPoints"] = value.ToString();

            return this;
        }

        public JsonData AddArenaOpponentsRatings() {
            if (Logic.ArenaPvPManager.arenaInfo != null && Logic.ArenaPvPManager.arenaInfo.enemyList != null) {
                var ratingSet = new List<int>();

                foreach (var armyDescription in Logic.ArenaPvPManager.arenaInfo.enemyList.list) {
                    ratingSet.Add(SharedTypes.RatingProcessor.calcEffect(armyDescription.deck));
                }

                // Sorted ascending, so ratings 1200 and 950 give "[950, 1200]". A single rating is
                // written bare, and an empty enemy list writes nothing.
                ratingSet.Sort();

                if (ratingSet.Count == 1) {
                    m_data["arenaOpponentsRating"] = ratingSet[0].ToString();
                }
                else if (ratingSet.Count > 1) {
                    string opponentsRating = string.Empty;

                    for (int i = 0; i < ratingSet.Count; i++) {
                        opponentsRating += string.Format("{0}{1}", i > 0 ? ", " : string.Empty, ratingSet[i]);
                    }

                    m_data["arenaOpponentsRating"] = string.Format("[{0}]", opponentsRating);
                }
            }

            return this;
        }

        public JsonData AddArenaBasket() {
            if (Logic.ArenaPvPManager.arenaInfo != null) {
                m_data["arenaBasket"] = (Logic.ArenaPvPManager.arenaInfo.playerDivisionId + 1).ToString();
            }

            return this;
        }

        public JsonData AddEnemyId() {
            if (Battle.DefenderIndx < Battle.Defenders.Count && Battle.DefenderIndx >= 0) {
                var defender = Battle.Defenders[Battle.DefenderIndx];
                // Goes through AddOpponentId, so the defender id is cast to uint and subject to
                // its -1 rule.
                AddOpponentId((uint)defender.Id);
            }

            return this;
        }

        public JsonData AddBossWaveNumber() {
            if (Battle.Type == Veltelix.Battle.BattleType.Boss) {
                // Unlike the other index values, this one is sent as stored, without the one-based
                // shift.
                m_data["bossWaveNumber"] = Battle.DefenderIndx.ToString();
            }

            return this;
        }

        public JsonData AddStrikeNumber() {
            // Reads the streak from Battle; the overload below takes the number as an argument.
            m_data["strikeNumber"] = Battle.CurrentStreak.ToString();

            return this;
        }

        public JsonData AddStrikeNumber(int number) {
            m_data["strikeNumber"] = number.ToString();

            return this;
        }

        public JsonData AddActionInitiator(UnitSide? side) {
            const string key = "actionInitiator";

            // A null side or any other side value maps to "none".
            if (side == UnitSide.Agressor && side != null) {
                m_data[key] = "player";
            }
            else if (side == UnitSide.Defender && side != null) {
                m_data[key] = "opponent";
            }
            else {
                m_data[key] = "none";
            }

            return this;
        }

        public JsonData AddGlyphType(Veltelix.BattleLogic.UnitRace glyphType) {
            m_data["glyphType"] = glyphType.ToString();

            return this;
        }

        public JsonData AddChestId(int chestId) {
            // -1 marks no chest and leaves the key out.
            if (chestId != -1) {
                m_data["chestId"] = chestId.ToString();
            }

            return this;
        }

        public JsonData AddChestNumber(int chestNumber) {
            // Shifts a zero-based chest number to one-based, so 0 reports "1".
            m_data["chestNumber"] = (chestNumber + 1).ToString();

            return this;
        }

        public JsonData AddBlocksPlaced() {
            if (UserData.CurrentMissionData != null) {
                // Without mission data the key is left out.
                m_data["blocksPlaced"] = UserData.CurrentMissionData.CurrSize.ToString();
            }

            return this;
        }

        public JsonData AddGridItemCause(WorldGridSharedTypes.AddGridItemCause cause) {
            // Sent as "True" only for automatic placement; any other cause gives "False".
            m_data["isAutoBuild"] = (cause == WorldGridSharedTypes.AddGridItemCause.Auto).ToString();

            return this;
        }

        public JsonData AddQuestStatus(bool? questsCompleted) {
            // Three-state value: "1" for true, "0" for false, and "-1" when unknown (null).
            // AddBossStatus uses the same encoding.
            if (questsCompleted != null) {
                m_data["isQuestFinished"] = questsCompleted.Value ? "1" : "0";
            }
            else {
                m_data["isQuestFinished"] = "-1";
            }

            return this;
        }

        public JsonData AddBossStatus(bool? bossDefeated) {
            if (bossDefeated != null) {
                m_data["isBossBeated"] = bossDefeated.Value ? "1" : "0";
            }
            else {
                m_data["isBossBeated"] = "-1";
            }

            return this;
        }

        public JsonData AddOpponentId(uint opponentId) {
            // uint.MaxValue / 2 equals int.MaxValue (2147483647), so any id beyond the signed
            // 32-bit range is sent as "-1".
            if (opponentId > uint.MaxValue / 2) {
                m_data["opponentId"] = "-1";
            }
            else {
                m_data["opponentId"] = opponentId.ToString();
            }

            return this;
        }

        public JsonData AddTimes(int times) {
            m_data["times"] = times.ToString();

            return this;
        }

        public JsonData AddAgressorPortalResourceCoeff(float coeff) {
            // float.ToString uses the current culture, so the decimal separator follows device
            // settings; the same holds for the coefficient methods below.
            m_data["agressorPortalResourceCoeff"] = coeff.ToString();

            return this;
        }

        public JsonData AddUnitRareDropProb(float coeff) {
            m_data["unitRareDropProb"] = coeff.ToString();

            return this;
        }

        public JsonData AddEtherDropBossCoeff(float coeff) {
            m_data["etherDropBossCoeff"] = coeff.ToString();

            return this;
        }

        public JsonData AddEtherDropQuestCoeff(float coeff) {
            m_data["etherDropQuestCoeff"] = coeff.ToString();

            return this;
        }

        public JsonData AddEtherDropZoneCoeff(float coeff) {
            m_data["etherDropZoneCoeff"] = coeff.ToString();

            return this;
        }

        public JsonData AddBaseGoldCoeff(float coeff) {
            m_data["baseGoldCoeff"] = coeff.ToString();

            return this;
        }

        public JsonData AddStreakGoldCoeff(float coeff) {
            m_data["streakGoldCoeff"] = coeff.ToString();

            return this;
        }

        /// <summary>
        /// Every creature-valued key is built here. It writes the JSON-like object text by hand,
        /// with all fields quoted as strings, rarity shifted by one and isEther as True or False.
        /// For example, id 12, level 3, rarity value 0 and not ether give { "id":"12", "name":...,
        /// "lvl":"3", "rarity":"1", "isEther":"False" }.
        /// </summary>
        private static string FormatCreature(int id, int level, Veltelix.Battle.UnitRarity rarity, bool isEther) {
            var name = GetUnitEnglishName(id);

            return string.Format("{{ \"id\":\"{0}\", \"name\":\"{1}\", \"lvl\":\"{2}\", \"rarity\":\"{3}\", \"isEther\":\"{4}\" }}", id, name, level, (int)rarity + 1, isEther);
        }

        private static string FormatPassiveAbility(int id, int level) {
            var name = GetPassiveAbilityEnglishName(id);

            return string.Format("{{ \"id\":\"{0}\", \"name\":\"{1}\", \"lvl\":\"{2}\" }}", id, name, level);
        }

        /// <summary>
        /// Always looks up the English text, so the name does not follow the player's language; an
        /// unknown id yields the id in brackets, e.g. "[42]".
        /// </summary>
        private static string GetUnitEnglishName(int unitId) {
            Veltelix.Common.UnitText unit = null;

            if (Veltelix.Common.TextStorage.Units.TryGetValue(Veltelix.Common.Language.English, unitId, out unit)) {
                return unit.Name;
            }
            else {
                return string.Format("[{0}]", unitId);
            }
        }

        /// <summary>
        /// Same English lookup and bracketed-id fallback as GetUnitEnglishName, for passive
        /// abilities.
        /// </summary>
        private static string GetPassiveAbilityEnglishName(int abilityId) {
            Veltelix.Common.PassiveAbilityText passiveAbility = null;

            if (Veltelix.Common.TextStorage.PassiveAbilities.TryGetValue(Veltelix.Common.Language.English, abilityId, out passiveAbility)) {
                return passiveAbility.Get(0).Name;
            }
            else {
                return string.Format("[{0}]", abilityId);
            }
        }

        public JsonData AddExceptionMsg(string message) {
            m_data["exceptionMsg"] = message;

            return this;
        }

        public JsonData AddGoogleQuestStep(int questStep) {
            m_data["googleQuestStep"] = questStep.ToString();

            return this;
        }

        public JsonData AddGoogleQuestId(string questId) {
            m_data["googleQuestId"] = questId;

            return this;
        }

        public JsonData AddBuildingType(string buildingType) {
            m_data["buildingType"] = buildingType;

            return this;
        }

        public JsonData AddABTestGroup() {
            // Precedence: with no test running the group is NONE; otherwise the current mission's
            // stored group wins over the locally stored group.
            if (!LocalData.Instance.ABTestGroupInfo.testInProgress) {
                m_data["abTestGroup"] = SharedConsts.ABTestGroup.NONE.ToString();
            }
            else if (UserData.CurrentMissionData != null){
                m_data["abTestGroup"] = UserData.CurrentMissionData.ABTestGroup.ToString();
            }
            else {
                m_data["abTestGroup"] = LocalData.Instance.ABTestGroupInfo.group.ToString();
            }

            return this;
        }

        public JsonData AddBuildingBuffs() {
            // Without mission data the buff key is left out entirely.
            if (UserData.CurrentMissionData == null) {
                return this;
            }

            // Slots 0, 1 and 2 sum the bonus for Vital, Kinet and Chaot buildings; other races and
            // null entries add nothing.
            var buffs = new[] { 0, 0, 0 };

            foreach (var buffBuilding in UserData.CurrentMissionData.BuffBuildings) {
                if (buffBuilding == null) {
                    continue;
                }

                switch (buffBuilding.buffRace) {
                    case UnitRace.Vital: {
                        buffs[0] += GameParamStorage.mgCommonParam.BuildingDamageBonus;
                        break;
                    }
                    case UnitRace.Kinet: {
                        buffs[1] += GameParamStorage.mgCommonParam.BuildingDamageBonus;
                        break;
                    }
                    case UnitRace.Chaot: {
                        buffs[2] += GameParamStorage.mgCommonParam.BuildingDamageBonus;
                        break;
                    }
                }
            }

            // Only whether each sum is positive is sent. For example, one Kinet building with a
            // positive BuildingDamageBonus gives [ "False", "True", "False" ].
            m_data["buff"] = string.Format("[ \"{0}\", \"{1}\", \"{2}\" ]", buffs[0] > 0, buffs[1] > 0, buffs[2] > 0);

            return this;
        }

        public JsonData AddPurchaseSource(SharedTypes.PurchaseSource purchaseSource) {
            m_data["purchaseSource"] = purchaseSource.ToString();

            return this;
        }

        public JsonData AddOfferType(SharedTypes.OfferSlots offerSlots) {
            m_data["offerType"] = offerSlots.ToString();

            return this;
        }

        public JsonData AddResourceType(SharedTypes.UserResource resourceType) {
            m_data["resourceType"] = resourceType.ToString();

            return this;
        }
    }
}
