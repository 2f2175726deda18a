/*
 * Lists logic action kinds, invalid (0) and debug_error (1). This type is separate from
 * Veltelix.BattleLogic.ActionType.
 */
namespace Logic
{
    public enum ActionType
    {
        invalid,
        debug_error
    }
}
