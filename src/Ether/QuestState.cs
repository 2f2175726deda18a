/*
 * Orders a quest from INACTIVE (0) through ACTIVE and REWARD to COMPLETE (3).
 */
namespace Ether
{
	public enum QuestState
	{
		INACTIVE = 0,
		ACTIVE = 1,
		REWARD = 2,
		COMPLETE = 3,
	}
}
