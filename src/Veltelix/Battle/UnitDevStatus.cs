/*
 * Unit development statuses with explicit, gapped values, where Approved is zero, the default.
 */
namespace Veltelix.Battle
{
    public enum UnitDevStatus
    {
        Approved = 0,
        ForAnimationApproval = 1,
        ForEffectApproval = 2,
        WorkInProgress = 10,
        Temporary = 11,
        Boss = 30
    }
}
