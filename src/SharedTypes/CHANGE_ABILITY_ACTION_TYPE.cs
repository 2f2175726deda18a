/*
 * Says whether an ability change adds (0) or removes (1) the ability.
 */
namespace SharedTypes
{
    public enum CHANGE_ABILITY_ACTION_TYPE
    {
        Add,
        Remove,
    }
}
