/*
 * Serializable reward entry with a type, a value and an extra integer param1.
 */
using UnityEngine;

[System.Serializable]
public class QuestReward
{
    [SerializeField]
    public Ether.QuestRewardType rewardType;
    [SerializeField]
    public int rewardValue;
	[SerializeField]
	public int param1;
	
    public QuestReward()
    {}
    
    public QuestReward( Ether.QuestRewardType type, int value )
    {
        rewardType  = type;
        rewardValue = value;
    }
	
    /// <summary>
    /// The two-argument constructor does not set param1, so it is copied separately afterwards.
    /// </summary>
    public QuestReward Clone()
    {
        var clone = new QuestReward( rewardType, rewardValue );
		clone.param1 = param1;
        return clone;
    }
}
