/*
 * Splits quests into two categories, Building (0) and Battle (1).
 */
namespace Ether
{
    public enum QuestCategory
    {
        Building,
        Battle,
    }
}
