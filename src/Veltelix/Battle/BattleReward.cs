/*
 * Accumulates the rewards of one battle: currency-like amounts, reward units and an optional
 * passive ability. Each amount has its own Add method that adds the value and keeps the total from
 * dropping below zero. AddResource routes a UserResource to those methods. Reward units are
 * checked against the UnitData storage before they are stored, and callers read everything through
 * getters and a read-only unit list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedTypes;


namespace Veltelix.Battle
{
    public class BattleReward
    {
        /// <summary>
        /// One reward unit by id and level. The ether flag defaults to false, and AddUnit below
        /// never sets it.
        /// </summary>
        public class Unit
        {
            private bool m_isEther;
            private int m_id = -1;
            private int m_level = 1;

            public Unit(int id, int level, bool isEther = false)
            {
                m_id = id;
                m_level = level;
                m_isEther = isEther;
            }

            public int Id
            {
                get
                {
                    return m_id;
                }
            }

            public int Level
            {
                get
                {
                    return m_level;
                }
            }

            public bool IsEther
            {
                get
                {
                    return m_isEther;
                }
            }
        }

        private int m_gold;
        private int m_aliveUnitGoldBonus;
        private int m_ether;
        private int m_friendPoints;
        private int m_pvpPoints;
        private int m_jokers;
        private int m_crystals;
        private int m_runes;
        private PassiveAbility m_passiveAbility;

        private List<Unit> m_units = new List<Unit>();

        #region Public Methods

        public BattleReward()
        {
        }        
       
        public int Gold
        {
            get
            {
                return m_gold;
            }
        }
        
        public int Ether
        {
            get
            {
                return m_ether;
            }
        }

        public int FriendPoints
        {
            get
            {
                return m_friendPoints;
            }
        }

        public int PvPPoints
        {
            get
            {
                return m_pvpPoints;
            }
        }

        public int Jokers
        {
            get
            {
                return m_jokers;
            }
        }

        public int Crystals
        {
            get
            {
                return m_crystals;
            }
        }

        public int Runes
        {
            get
            {
                return m_runes;
            }
        }

        public PassiveAbility PassiveAbil
        {
            get
            {
                return m_passiveAbility;
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<Unit> Units
        {
            get
            {
                return m_units.AsReadOnly();
            }
        }

        public void AddResource(UserResource resource, int value)
        {
            // ETHER_WIND goes to runes. Any resource not listed is ignored, and PvP points are
            // added only through AddPvPPoints.
            switch (resource)
            {
                case UserResource.GOLD:
                    AddGold(value);
                    break;
                case UserResource.ETHER:
                    AddEther(value);
                    break;
                case UserResource.FRIENDS_POINTS:
                    AddFriendPoints(value);
                    break;
                case UserResource.JOKER:
                    AddJokers(value);
                    break;
                case UserResource.CRYSTALS:
                    AddCrystals(value);
                    break;
                case UserResource.ETHER_WIND:
                    AddRunes(value);
                    break;
            }
        }

        public void AddRunes(int value)
        {
            // Negative values lower the total but never below zero: 5 runes plus -8 becomes 0.
            m_runes += value;
            m_runes = UnityEngine.Mathf.Clamp(m_runes, 0, int.MaxValue);
        }

        public void AddCrystals(int value)
        {
            // Same add-then-clamp rule as AddRunes.
            m_crystals += value;
            m_crystals = UnityEngine.Mathf.Clamp(m_crystals, 0, int.MaxValue);
        }

        public void AddJokers(int value)
        {
            m_jokers += value;
            m_jokers = UnityEngine.Mathf.Clamp(m_jokers, 0, int.MaxValue);
        }

        public void AddGold(int value)
        {
            m_gold += value;
            m_gold = UnityEngine.Mathf.Clamp(m_gold, 0, int.MaxValue);
        }

        public void AddEther(int value)
        {
            m_ether += value;
            m_ether = UnityEngine.Mathf.Clamp(m_ether, 0, int.MaxValue);
        }

        public void AddFriendPoints(int value)
        {
            m_friendPoints += value;
            m_friendPoints = UnityEngine.Mathf.Clamp(m_friendPoints, 0, int.MaxValue);
        }

        public void AddPvPPoints(int value)
        {
            m_pvpPoints += value;
            m_pvpPoints = UnityEngine.Mathf.Clamp(m_pvpPoints, 0, int.MaxValue);
        }

        public void AddUnit(int id, int level)
        {
            // Ids missing from the UnitData storage are skipped with a warning. Repeated ids are
            // allowed and add separate entries.
            if (!StorageBase<UnitData>.Instance.Contains(id))
            {
                UnityEngine.Debug.LogWarning("Add unit to battle reward failed. Unit with id " + id + " does not exist");
                return;
            }
            m_units.Add(new Unit(id, level));
        }

        public void SetPassiveAbility(PassiveAbility pa)
        {
            // Null and invalid abilities both clear the stored ability, so PassiveAbil is either
            // null or an ability whose IsValid is true.
            m_passiveAbility = pa == null || !pa.IsValid ? null : pa;
        }

        #endregion
    }
}
