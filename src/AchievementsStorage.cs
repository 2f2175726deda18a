/*
 * Groups the loaded achievements by type when the asset is enabled, so that AchievmentsManager can
 * fetch all achievements of one type already sorted by Parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AchievementsStorage : StorageBase<AchievementData>
{
	private Dictionary<String, List<AchievementData>> AchievmetnsByType;
	
	public List<AchievementData> GetAchivmentsListByType(AchievementData.AchievmentType type)
	{
		// OnEnable must have run first, because it creates the dictionary. A missing type yields a
		// new empty list. A present type returns the stored list itself, so any change to that
		// list persists.
		if (AchievmetnsByType.ContainsKey (type.ToString ())) {
			return AchievmetnsByType[type.ToString ()];
		}else{
			return new List<AchievementData>();
		}
	}

    public override StorageType StorageType
    {
        get { return global::StorageType.Achievments; }
    }

    public override string BinarySavePath
    {
        get { return string.Empty; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
		
		AchievmetnsByType = new Dictionary<String, List<AchievementData>>();
		
		// Types with no achievements get no key. Each list is keyed by the enum's name and sorted
		// ascending by Parameter. After the loop, m_items is emptied.
		foreach(AchievementData.AchievmentType tType in Enum.GetValues(typeof(AchievementData.AchievmentType)))
		{
			AchievementData.AchievmentType at =tType;
			List<AchievementData> tmp = m_items.FindAll(delegate(AchievementData ad) {
				return ad.Type == at;
			});

			if (tmp.Count > 0){
				tmp.Sort(AchievementData.CompareAchievmentsByParam);
				AchievmetnsByType.Add (at.ToString (), tmp);
			}
		}
		m_items.Clear ();

        
    }
}
