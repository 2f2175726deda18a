/*
 * Describes one achievement as a serialized record and looks records up by id through the shared
 * StorageBase<AchievementData> instance. Its ids, type and Parameter are read-only, and FBId picks
 * between m_fb_id_live and m_fb_id on each read, according to Social.FBOpenGraph.LiveApp.
 */
using UnityEngine;
using System;
using Veltelix.Common;

[Serializable]
public class AchievementData : IStorageData {
	public enum AchievmentType{
		Undefined = 0,
		NewCreatures =1,
		Enchance=2,
		ExcellentEnchance=3,
		NewCompaign = 4,
		FBConnect = 5,
		InGameFriends = 6,
		HonorPoints = 7, 
		APVPFlagAttack = 8,
		APVPFlagRevenge = 9,
		TutorialComplition = 10,
		GameCompleted = 11
	}

    [SerializeField]
    private AchievmentType m_type;

    [SerializeField]
    private int m_id = -1;

    [SerializeField]
    private int m_parameter = -1;

	[SerializeField]
	private string m_gc_id = string.Empty;

	[SerializeField]
	private string m_gpgs_id = string.Empty;

	[SerializeField]
	private string m_fb_id = string.Empty;

	[SerializeField]
	private string m_fb_id_live = string.Empty;
	
	/// <summary>
	/// Orders records ascending by Parameter and returns 0 on ties, so the lists that
	/// AchievementsStorage sorts with it run from the lowest threshold up. Both arguments must be
	/// non-null.
	/// </summary>
	public static int CompareAchievmentsByParam(AchievementData a, AchievementData b)
	{
		if (a.m_parameter > b.m_parameter) {
			return 1;
		} else if (a.m_parameter < b.m_parameter) {
			return -1;
		}
		return 0;
	}

	public static AchievementData Get(int id)
	{
        return StorageBase<AchievementData>.Instance.Get(id);
	}

	public static bool Exist(int id)
	{
        return StorageBase<AchievementData>.Instance.Contains(id);
	}

    public int Id
    {
        get { return m_id; }
    }

    public AchievmentType Type
    {
        get { return m_type; }
    }

    public int Parameter
    {
        get { return m_parameter; }
    }

	public string GCId
	{
		get { return m_gc_id; }
	}

	public string GPGSId
	{
		get { return m_gpgs_id; }
	}
	
	public string Name
	{
		// Uses m_id as the key into TextStorage.Achievments, so that table must hold an entry for
		// every id that is shown.
		get { return TextStorage.Achievments[m_id].Name; }
	}

    public string FBId {
		get { 
			if(Social.FBOpenGraph.LiveApp){
				return m_fb_id_live;
			}else{
				return m_fb_id;
			}
		}
	}
}
