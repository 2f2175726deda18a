/*
 * Adds value to a user resource, or subtracts its magnitude when value is negative, then finishes.
 */
using HutongGames.PlayMaker;
using SharedTypes;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords GameLogic")]
    [Tooltip("")]
    public class AddResource : FsmStateAction
    {
        public ResourceType resource;
        public int value;

        public override void OnEnter()
        {
            // Blocks and MaxBloks are skipped. Other values are cast by number to UserResource, so
            // the two enums must line up. For example, value -5 calls DecrResource(res, 5).
            if (resource != ResourceType.Blocks && resource != ResourceType.MaxBloks) {
                UserResource res = (UserResource)resource;
                if (value >= 0)
                    UserData.Stats.IncrResource(res, value);
                else
                    UserData.Stats.DecrResource(res, -value);
            }
            Finish();
        }
    }
}
