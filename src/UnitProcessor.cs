/*
 * Computes and applies unit fusion, in which donor units give experience to a recipient unit in
 * exchange for ETHER. RegisterEnhance rolls Normal or Excellent and stores the pending fusion in
 * the static m_currentEnhance. Enchance must be called after it: it reads that pending fusion,
 * resolves the donors, builds an EnhanceResult through GetEnhanceOutput, charges the price,
 * applies the experience, removes the donors, dispatches events and clears the pending state.
 * EnhanceResult sums the experience of each donor plus any Excellent bonus, and derives the price
 * from the level that experience would reach. The selection classes hold the units picked on
 * screen and drop any unit reported as sold.
 */
using System.Collections.Generic;
using System.Linq;

public static class UnitProcessor
{
    /// <summary>
    /// Preview of a fusion: the recipient plus one Item per donor. exp and price are recomputed on
    /// every read from the current items and bonusExp.
    /// </summary>
    public class EnhanceResult
    {
        private List<Item> _units = new List<Item>();

        public class Item
        {
            public Item(UnitInstance unitInstance, int baseExp, float bonusCoeff)
            {
                this.unitInstance = unitInstance;
                this.baseExp = baseExp;
                this.bonusCoeff = bonusCoeff;
            }

            public UnitInstance unitInstance { get; private set; }

            public int baseExp { get; private set; }

            /// <summary>
            /// Truncates toward zero: baseExp 30 with coefficient 1.25 gives 37.5, which reads as
            /// 37.
            /// </summary>
            public int exp
            {
                get{ return (int)(baseExp * bonusCoeff);}
            }

            public float bonusCoeff { get; private set; }
        }

        public EnhanceResult(UnitInstance baseUnit)
        {
            this.baseUnit = baseUnit;
        }

        public UnitInstance baseUnit { get; private set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Item> units
        {
            get{ return _units.AsReadOnly(); }
        }

        public int exp
        {
            get
            {
                // Sums the truncated exp of every item, then adds bonusExp. With no items the
                // result is just bonusExp.
                int exp = 0;
                foreach (var item in _units)
                    exp += item.exp;
                return exp + bonusExp;
            }
        }

        public int bonusExp { get; set; }

        public int price
        {
            get
            {
                // Works on a clone, so the preview never changes the recipient. The clone receives
                // the full exp and the price curve is evaluated at the level it reaches, so the
                // price follows the resulting level rather than the raw experience.
                var unit = baseUnit.Clone();
                unit.AddExperience(exp);
                return GameParamStorage.unitFusionParam.levelToPrice.evaluateAndRoundToInt(unit.Level);
            }
        }

        public Item getByCollectionId(int collectionId)
        {
            // Returns the first donor item with that collection id, or null if there is none.
            return _units.Find(i => i.unitInstance.CollectionId == collectionId);
        }

        public void addUnit(Item item)
        {
            _units.Add(item);
        }
    }

    /// <summary>
    /// Upper bound on donor ids per fusion, checked in GetEnchanceDonors. It also sets the number
    /// of donor slots in FusionSelection.
    /// </summary>
    public const int FUSION_MAX_DONOR_UNITS = 4;

    public enum EnhanceType
    {
        Normal,
        Excellent
    }

    /// <summary>
    /// Pending fusion recorded by RegisterEnhance and consumed by Enchance. The donor list is
    /// stored as the reference the caller passed.
    /// </summary>
    private class EnhanceObject
    {
        public EnhanceObject(int baseId, List<int> donorIds, EnhanceType type)
        {
            recipientId = baseId;
            this.donorIds = donorIds;
            this.type = type;
        }

        public int recipientId { get; private set; }

        public List<int> donorIds { get; private set; }

        public EnhanceType type { get; private set; }
    }

    /// <summary>
    /// At most one fusion is pending. A new RegisterEnhance call overwrites it, and only a
    /// successful Enchance resets it to null, so a failed attempt leaves it in place.
    /// </summary>
    private static EnhanceObject m_currentEnhance = null;

    /// <summary>
    /// Performs the registered fusion. It returns false in these cases: nothing is registered, the
    /// recipient or donors can't be resolved, feeding is refused, or ETHER is short. Every check
    /// runs before any resource, experience or collection change.
    /// </summary>
    public static bool Enchance(EnhanceType type, System.Action<FusionResult> callback)
    {
        if (m_currentEnhance == null) return false;

        // A fusion rolled as Normal can't be run as Excellent. One rolled as Excellent may be run
        // as Normal, which leaves out the bonus experience.
        if (m_currentEnhance.type == UnitProcessor.EnhanceType.Normal && type == UnitProcessor.EnhanceType.Excellent) return false;

        var baseId = m_currentEnhance.recipientId;
        var donorIds = m_currentEnhance.donorIds;

        var baseUnit = UserData.UnitCollection.GetUnitCopy(baseId);
        if (baseUnit == null)
        {
            UnityEngine.Debug.LogError("Unit with collectionId " + baseId + " not exist");
            return false;
        }

        var donors = GetEnchanceDonors(baseId, donorIds);
        if (donors.Count == 0) return false;

        // Second copy taken before any change; it serves as the before-state for LevelDelta and
        // UnitBefore.
        var preFusionBase = UserData.UnitCollection.GetUnitCopy(baseId);

        if (!UserData.UnitCollection.CanFeed(donors.Count))
        {
            UnityEngine.Debug.LogError("Can't feed " + donors.Count + " units");
            return false;
        }

        // The bonus must be set before price is read, because price is derived from exp, which
        // includes bonusExp.
        var exchInfo = GetEnhanceOutput(baseUnit, donors);
        if (type == UnitProcessor.EnhanceType.Excellent)
            exchInfo.bonusExp = GetExcellentFusionExp(baseUnit.Level);
        if (!UserData.Stats.IsResEnough(SharedTypes.UserResource.ETHER, exchInfo.price))
        {
            UnityEngine.Debug.LogError("Player doesn't have enough gold to fuse the units");
            return false;
        }


        UserData.Stats.DecrResource(SharedTypes.UserResource.ETHER, exchInfo.price);
        // Experience is applied by collection id. A fresh copy is then read to capture the new
        // level.
        UserData.UnitCollection.AddExperience(baseUnit.CollectionId, exchInfo.exp);

        var postFusionBase = UserData.UnitCollection.GetUnitCopy(baseId);

        // Removes units by the registered ids.
        foreach (var id in donorIds)
            UserData.UnitCollection.Remove(id);

        FusionResult result = new FusionResult()
        {
            LevelDelta = postFusionBase.Level - preFusionBase.Level,
            UnitBefore = preFusionBase,
            UnitAfter = postFusionBase,
            ExcellentExp = exchInfo.bonusExp,
        };

        int levelDelta = postFusionBase.Level - preFusionBase.Level;

        // The event carries the level gain together with baseUnit, the copy taken before fusion.
        var evt = new Ether.Events.UnitFusedEventData(result.LevelDelta, 0, baseUnit);
        GameCore.Session.globalEventSystem.dispatch(evt);
        // The army update is sent only when the level rose and the unit is in the deck. For
        // example, a gain of 0 levels sends only the fused event.
        if (levelDelta > 0 && UserData.UnitCollection.IsInDeck(result.UnitAfter.CollectionId))
        {
            GameCore.Session.globalEventSystem.dispatch(new Ether.Events.ArmyUpdatedEventData());
        }


        if (callback != null)
            callback(result);

        // Cleared after the callback, so the callback still runs while the fusion is pending.
        m_currentEnhance = null;
        return true;
    }

    /// <summary>
    /// Rolls the fusion type and stores the pending fusion. The draw from Next(101) is compared
    /// with excellentChance: with a chance of 25, a draw of 24 gives Excellent and a draw of 25
    /// gives Normal.
    /// </summary>
    public static EnhanceType RegisterEnhance(int recipientId, List<int> donorIds)
    {
        float excellentChance = GameParamStorage.unitFusionParam.excellentChance;
        if (SharedTypes.RandomStatic.Next(101) < excellentChance)
        {
            m_currentEnhance = new EnhanceObject(recipientId, donorIds, EnhanceType.Excellent);
        }
        else
        {
            m_currentEnhance = new EnhanceObject(recipientId, donorIds, EnhanceType.Normal);
        }

        return m_currentEnhance.type;
    }

    /// <summary>
    /// Resolves donor ids to unit copies. It returns an empty list, which makes Enchance fail, when
    /// any id equals the recipient or the id count is 0 or above FUSION_MAX_DONOR_UNITS. Ids with
    /// no unit are logged and skipped, so 3 ids with one missing yield 2 donors.
    /// </summary>
    private static List<UnitInstance> GetEnchanceDonors(int recipientId, List<int> donorIds)
    {
        List<UnitInstance> donors = new List<UnitInstance>();

        foreach (var collectionId in donorIds)
        {
            if (collectionId == recipientId)
            {
                UnityEngine.Debug.LogError("Enchance failed. Inavalid arguments");
                return new List<UnitInstance>();
            }

            var unit = UserData.UnitCollection.GetUnitCopy(collectionId);
            if (unit == null)
            {
                UnityEngine.Debug.LogError("Unit instance with collection id " + collectionId + " not exist");
                continue;
            }

            donors.Add(unit);
        }

        // This check counts donorIds rather than resolved donors, so skipped ids don't change its
        // outcome.
        if (donorIds.Count == 0 || donorIds.Count > FUSION_MAX_DONOR_UNITS)
        {
            UnityEngine.Debug.LogError("Too many donor units");
            return new List<UnitInstance>();
        }

        return donors;
    }

    /// <summary>
    /// Builds the preview without touching the collection, so callers can show exp and price before
    /// calling Enchance.
    /// </summary>
    public static EnhanceResult GetEnhanceOutput(UnitInstance recipient, List<UnitInstance> donors)
    {
        EnhanceResult result = new EnhanceResult(recipient);

        float kDefault = GameParamStorage.unitFusionParam.kDefault;

        foreach (var donor in donors)
        {
            float kUnit = kDefault;

            // A matching unit id takes priority over a matching race; otherwise kDefault applies.
            if (donor.UnitId == recipient.UnitId)
                kUnit = GameParamStorage.unitFusionParam.bonusKSameUnit;
            else if (donor.UnitData.Race == recipient.UnitData.Race)
                kUnit = GameParamStorage.unitFusionParam.bonusKSameRace;

            // Base experience comes from a curve over the level gap. For example, a level 5 donor
            // fed to a level 8 recipient evaluates the curve at -3.
            int absoluteExp = GameParamStorage.unitFusionParam.fusionExpByDelta.evaluateAndTruncate(donor.Level - recipient.Level);

            // Odd values are rounded up to the next even number: 7 becomes 8. For negatives, -3 %
            // 2 is -1 in C#, so -3 becomes -2.
            if (absoluteExp % 2 != 0) absoluteExp++;

            result.addUnit(new EnhanceResult.Item(donor, absoluteExp, kUnit));
        }

        return result;
    }

    /// <summary>
    /// Both Excellent helpers evaluate their curve at the unit level minus the reference level of
    /// the highest unlocked main mission. For example, level 12 against reference 10 evaluates at
    /// 2.
    /// </summary>
    public static int GetExcellentFusionCost(int level)
    {
        return GameParamStorage.unitFusionParam.fusionExcellentCost.evaluateAndRoundToInt(level - GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).excellentFusionRefLevel);
    }

    public static int GetExcellentFusionExp(int level)
    {
        return GameParamStorage.unitFusionParam.fusionExcellentExpByDelta.evaluateAndRoundToInt(level - GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).excellentFusionRefLevel);
    }

    /// <summary>
    /// Returns the gap between two units in percent of a level, whatever the argument order. The
    /// units are ordered by Level plus Experience01 so that ui1 is the lower one. Example: ui1 at
    /// level 3 and 40 percent, ui2 at level 5 and 20 percent, gives levelDelta 2 and (2-1)*100 +
    /// (100-40) + 20 = 180. On the same level the result is the plain percent difference.
    /// </summary>
    public static int GetExpDifferenceInPercents(UnitInstance ui1, UnitInstance ui2)
    {
        if (ui1.Level + ui1.Experience01 > ui2.Level + ui2.Experience01)
        {
            var tmp = ui1;
            ui1 = ui2;
            ui2 = tmp;
        }

        int levelDelta = ui2.Level - ui1.Level;
        int result = levelDelta <= 0
                ? ui2.ExperiencePerc - ui1.ExperiencePerc
                : (levelDelta - 1)*100 + (100 - ui1.ExperiencePerc) + ui2.ExperiencePerc;

        return result;
    }

    /// <summary>
    /// Every selection implements this, so a sold unit can be dropped from whichever selection
    /// holds it.
    /// </summary>
    public interface ISelection
    {
        void onUnitSold(int collectionId);
    }


    public class MgBonusSelection : ISelection
    {
        public UnitInstance unit { get; set; }

        public void onUnitSold(int collectionId)
        {
            if (unit != null && unit.CollectionId == collectionId)
                unit = null;
        }

        /// <summary>
        /// The copy holds the same UnitInstance reference as the original.
        /// </summary>
        public MgBonusSelection getCopy()
        {
            MgBonusSelection copy = new MgBonusSelection();
            copy.unit = unit;

            return copy;
        }
    }

    public class DeckSelection : ISelection
    {
        public UnitInstance leftUnit { get; set; }
        public UnitInstance centralUnit { get; set; }
        public UnitInstance rightUnit { get; set; }

        /// <summary>
        /// Each slot is checked separately, so a unit placed in several slots is cleared from all
        /// of them.
        /// </summary>
        public void onUnitSold(int collectionId)
        {
            if (leftUnit != null && leftUnit.CollectionId == collectionId)
                leftUnit = null;
            if (centralUnit != null && centralUnit.CollectionId == collectionId)
                centralUnit = null;
            if (rightUnit != null && rightUnit.CollectionId == collectionId)
                rightUnit = null;
        }

        public DeckSelection getCopy()
        {
            DeckSelection copy = new DeckSelection();
            copy.leftUnit = leftUnit;
            copy.centralUnit = centralUnit;
            copy.rightUnit = rightUnit;

            return copy;
        }
    }


    /// <summary>
    /// Fusion screen state: one recipient and FUSION_MAX_DONOR_UNITS donor slots, which may have
    /// gaps between them.
    /// </summary>
    public class FusionSelection : ISelection
    {
        private UnitInstance _baseUnit;
        private UnitInstance[] _addUnits = new UnitInstance[FUSION_MAX_DONOR_UNITS];

        public UnitInstance baseUnit
        {
            get
            {
                // The getters return clones, so callers can't alter the stored units through them.
                return _baseUnit != null ? _baseUnit.Clone() : null;
            }
        }

        public List<UnitInstance> addUnits
        {
            get
            {
                List<UnitInstance> units = new List<UnitInstance>();
                for (int i = 0; i < _addUnits.Length; ++i)
                    if (_addUnits[i] != null)
                        units.Add(_addUnits[i].Clone());
                return units;
            }
        }

        /// <summary>
        /// Fixed layout: index 0 is the base slot, followed by one entry per donor slot with null
        /// kept for empty slots. The list therefore always has FUSION_MAX_DONOR_UNITS + 1 entries.
        /// </summary>
        public List<UnitInstance> allUnitsLayout
        {
            get
            {
                List<UnitInstance> units = new List<UnitInstance>();
                units.Add(_baseUnit);
                for (int i = 0; i < _addUnits.Length; ++i)
                    units.Add(_addUnits[i] != null ? _addUnits[i].Clone() : null);
                return units;
            }
        }

        public void setBaseUnit(UnitInstance ui)
        {
            _baseUnit = ui;
        }

        /// <summary>
        /// Fills the first empty slot and returns false when every slot is taken. Duplicates are
        /// not checked.
        /// </summary>
        public bool addUnit(UnitInstance ui)
        {
            for (int i = 0; i < _addUnits.Length; ++i)
            {
                if (_addUnits[i] == null)
                {
                    _addUnits[i] = ui;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passing null clears that slot; an index outside the slot range is rejected.
        /// </summary>
        public bool setUnitAt(UnitInstance ui, int index)
        {
            if (index < 0 || index >= _addUnits.Length)
                return false;
            _addUnits[index] = ui;
            return true;
        }

        public void clearBaseUnit()
        {
            _baseUnit = null;
        }

        public void removeUnit(int collectionId)
        {
            var index = getUnitIndex(collectionId);
            if (index != -1)
                _addUnits[index] = null;
        }

        public int getUnitIndex(int collectionId)
        {
            for (int i = 0; i < _addUnits.Length; ++i)
                if (_addUnits[i] != null && _addUnits[i].CollectionId == collectionId)
                    return i;
            return -1;
        }

        public void onUnitSold(int collectionId)
        {
            // The cloned baseUnit is used only to compare collection ids.
            if (baseUnit != null && baseUnit.CollectionId == collectionId)
                clearBaseUnit();
            removeUnit(collectionId);
        }

        public void clear()
        {
            _baseUnit = null;
            clearAddUnits();
        }

        public void clearAddUnits()
        {
            for (int i = 0; i < _addUnits.Length; ++i)
            {
                _addUnits[i] = null;
            }
        }

        public FusionSelection getCopy()
        {
            FusionSelection copy = new FusionSelection();
            copy._baseUnit = _baseUnit;
            // The slots are copied into the copy's own array, so later slot changes on either
            // object don't affect the other. The unit objects themselves are shared.
            _addUnits.CopyTo(copy._addUnits, 0);

            return copy;
        }
    }
}
