/*
 * Picks animation file variations for each AnimName, either from this object's own weighted lists
 * or, when a reference AnimVariations is set, from the reference's lists. Setting Reference sets
 * the UseReference flag on every list at once. Each lookup goes through GetAnimVariations, which
 * asks ShouldUseReference and then reads GetVariationsList on the chosen object. Three selectors
 * use the result: a weighted random pick, the first entry, and a round-robin that remembers its
 * last index per AnimName in this instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Veltelix.Battle
{
	[Serializable]
	public class AnimVariations
	{
		[Serializable]
		class VariationList
		{
			[SerializeField]
			List<Variation> m_items = new List<Variation>();

			/// <summary>
			/// Public, so Unity serializes it, but it only has an effect while a Reference is set,
			/// because ShouldUseReference returns false otherwise.
			/// </summary>
			public bool UseReference = true;

			public List<Variation> Items { get { return m_items; } }
		}

		[Serializable]
		public class Variation
		{
			[SerializeField]
			string m_name = string.Empty;
			[SerializeField]
			int m_weight = 1;

			public string Name { get { return m_name; } }
			public int Weight { get { return m_weight; } }
		}


		/// <summary>
		/// A private field without SerializeField is not serialized, so the reference has to be
		/// assigned at runtime through Reference.
		/// </summary>
		private AnimVariations m_reference = null;
		/// <summary>
		/// Seeded from the millisecond part of the current time, a value from 0 to 999.
		/// </summary>
		private System.Random m_random = new System.Random(DateTime.UtcNow.Millisecond);
		/// <summary>
		/// Cursor per AnimName for GetNextAnimFileName; it is kept in this instance even when the
		/// lists come from Reference.
		/// </summary>
		private Dictionary<AnimName, int> m_lastVariationIndex = new Dictionary<AnimName, int>();

		[SerializeField]
		VariationList m_idle = new VariationList();
		[SerializeField]
		VariationList m_attack = new VariationList();
		[SerializeField]
		VariationList m_attack2 = new VariationList();
		[SerializeField]
		VariationList m_attack3 = new VariationList();
		[SerializeField]
		VariationList m_cast = new VariationList();
		[SerializeField]
		VariationList m_cast2 = new VariationList();
		[SerializeField]
		VariationList m_damage = new VariationList();
		[SerializeField]
		VariationList m_death = new VariationList();
		[SerializeField]
		VariationList m_idle_fusion = new VariationList();

        #region Properties
        public AnimVariations Reference
        {
            get
            {
                return m_reference;
            }
            set
            {
                // Assigning the same reference again returns early, so any per-list flags set by
                // hand survive.
                if (m_reference == value)
                    return;

                m_reference = value;

                // Every AnimName value is visited; a value without a list case logs an error and
                // gets a throwaway list, so its flag change is lost.
                var keys = Enum.GetValues(typeof(AnimName));
                foreach(AnimName key in keys)
                    GetVariationsList(key).UseReference = (m_reference != null);
            }
        }
        #endregion
		
		/// <summary>
		/// Weighted pick: null for an empty list or all-zero weights,
		/// and the roll 0..totalWeight-1 never picks a zero-weight entry.
		/// </summary>
		public Variation GetAnimFileName(AnimName animName)
		{
			var variations = GetAnimVariations(animName);
			if (variations.Count == 0)
				return null;

			int totalWeight = 0;
			for (int i = 0; i < variations.Count; i++)
				totalWeight += variations[i].Weight;

			if (totalWeight == 0)
				return null;

			// Next excludes its maximum, so with weights 2 and 1 the rolls 0 and 1 pick the first
			// entry and the roll 2 picks the second.
			int random = m_random.Next(0, totalWeight);
			int accumWeight = 0;
			for (int i = 0; i < variations.Count; i++)
			{
				accumWeight += variations[i].Weight;
				if (accumWeight > random)
					return variations[i];
			}

			Debug.LogWarning("Unexpected code path");
			return null;
		}
		
		public Variation GetFixedAnimFileName(AnimName animName)
		{
			var variations = GetAnimVariations(animName);
			if (variations.Count == 0)
				return null;

			// Always the first entry, regardless of weight.
			return variations [0];

		}
		
		public Variation GetNextAnimFileName(AnimName animName)
		{
			var variations = GetAnimVariations(animName);
			if (variations.Count == 0)
				return null;


			// The cursor starts at -1 so that the first call returns index 0.
			if(!m_lastVariationIndex.ContainsKey(animName))
				m_lastVariationIndex[animName] = -1;

			m_lastVariationIndex[animName] = ++m_lastVariationIndex[animName];
			// Wrapping by the current count keeps the index valid even if the list size changed;
			// with 3 entries, successive calls return 0, 1, 2, 0 and so on.
			m_lastVariationIndex[animName] = m_lastVariationIndex[animName]%variations.Count;

			return variations [m_lastVariationIndex[animName]];

		}

		



		/// <summary>
		/// Returns names in stored order, including zero-weight entries, and an empty list when
		/// there are none.
		/// </summary>
		public List<string> GetAllAnimFileNames(AnimName animName)
		{
			var variations = GetAnimVariations(animName);

			var ret = new List<string>();
			foreach(var v in variations)
				ret.Add(v.Name);

			return ret;
		}

        private bool ShouldUseReference(AnimName animName)
        {
            // Without a reference, each list's own UseReference flag is ignored.
            if (Reference == null)
                return false;

            var ret = false;
            switch (animName)
            {
                case AnimName.Idle:
                    ret = m_idle.UseReference;
                    break;
                case AnimName.Attack:
                    ret = m_attack.UseReference;
                    break;
                    case AnimName.Attack2:
                    ret = m_attack2.UseReference;
                    break;
                    case AnimName.Attack3:
                    ret = m_attack3.UseReference;
                    break;
                case AnimName.Cast:
                    ret = m_cast.UseReference;
                    break;
                    case AnimName.Cast2:
                    ret = m_cast2.UseReference;
                    break;
                case AnimName.Damage:
                    ret = m_damage.UseReference;
                    break;
                case AnimName.Death:
                    ret = m_death.UseReference;
                    break;
                case AnimName.Idle_fusion:
                    ret = m_idle_fusion.UseReference;
                    break;
                default:
                    // An unhandled name leaves ret false, so the lookup falls back to this
                    // object's own list.
                    Debug.LogError(string.Format("Case for {0} not implemented", animName));
                    break;
            }

            return ret;
        }

		private VariationList GetVariationsList(AnimName animName)
		{
            // This fresh empty list is returned only for an unhandled name, so callers get no
            // variations rather than null.
            var ret = new VariationList();
			switch (animName)
			{
			case AnimName.Idle:
                ret = m_idle;
				break;
			case AnimName.Attack:
                ret = m_attack;
				break;
            	case AnimName.Attack2:
                ret = m_attack2;
				break;
            	case AnimName.Attack3:
                ret = m_attack3;
				break;
			case AnimName.Cast:
                ret = m_cast;
				break;
            	case AnimName.Cast2:
                ret = m_cast2;
				break;
			case AnimName.Damage:
                ret = m_damage;
				break;
			case AnimName.Death:
                ret = m_death;
				break;
                case AnimName.Idle_fusion:
                ret = m_idle_fusion;
                break;
			default:
				Debug.LogError(string.Format("Case for {0} not implemented", animName));
                break;
			}

            return ret;
        }

        private List < Variation > GetAnimVariations(AnimName animName)
        {
            var useReference = ShouldUseReference(animName);
            // The reference's lists are read directly through its GetVariationsList, so the
            // reference's own Reference is not followed any further.
            var ret = !useReference ? GetVariationsList(animName).Items :Reference.GetVariationsList(animName).Items;
            return ret;
        }
	}

   
    
}
