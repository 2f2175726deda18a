/*
 * Compares a user or mission resource against a fixed value on every update and sends onTrue on
 * each frame the comparison holds. Most types are read from UserData.Stats, while Blocks and
 * MaxBloks come from the current mission's current and maximum size. When the comparison fails and
 * finishedIfNotTrue is set, the action finishes. Otherwise it keeps polling, so a state can wait
 * for a resource to reach a threshold.
 */
using HutongGames.PlayMaker;
using UnityEngine;

using SharedTypes;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords GameLogic")]
    [Tooltip("")]
    public class CompareResource : FsmStateAction
    {
        public enum Condition
        {
            Equal,
            NotEqual,
            Grater,
            GreaterOrEqual,
            Less,
            LessOrEqual,
        }


        public ResourceType resource;
        public Condition condition;
        public int value;

        /// <summary>
        /// Only a false result can finish the action; a true result just raises onTrue, and the
        /// action keeps running unless that event leaves the state.
        /// </summary>
        public bool finishedIfNotTrue;
        public FsmEvent onTrue;

        public override void Reset()
        {
            resource = ResourceType.Gold;
            condition = Condition.Equal;
            value = 0;
            finishedIfNotTrue = false;
        }

        public override void OnUpdate()
        {
            // A resource type not listed below compares as 0.
            int resValue = 0;

            switch (resource)
            {
                case ResourceType.Gold:
                    resValue = UserData.Stats.Gold;
                    break;
                case ResourceType.Ether:
                    resValue = UserData.Stats.Ether;
                    break;
                case ResourceType.FriendPoints:
                    resValue = UserData.Stats.FriendPoints;
                    break;
                case ResourceType.Lives:
                    resValue = UserData.Stats.Lives;
                    break;
                case ResourceType.Blocks:
                    resValue = UserData.CurrentMissionData.CurrSize;
                    break;
                case ResourceType.Crystals:
                    resValue = UserData.Stats.Crystals;
                    break;
                case ResourceType.EtherWind:
                    resValue = UserData.Stats.EtherWind;
                    break;
                case ResourceType.MaxBloks:
                    resValue = UserData.CurrentMissionData.MaxSize;
                    break;
            }
            bool condvalue = false;

            // The resource value is the left operand, so Less with value 10 is true for 9 gold.
            switch (condition)
            {
                case Condition.Equal:
                    condvalue = resValue == value;
                    break;
                case Condition.NotEqual:
                    condvalue = resValue != value;
                    break;
                case Condition.Grater:
                    condvalue = resValue > value;
                    break;
                case Condition.GreaterOrEqual:
                    condvalue = resValue >= value;
                    break;
                case Condition.Less:
                    condvalue = resValue < value;
                    break;
                case Condition.LessOrEqual:
                    condvalue = resValue <= value;
                    break;
            }

            if (condvalue)
            {
                // With no onTrue event set, a true result does nothing at all.
                if (onTrue != null)
                    Fsm.Event(onTrue);
            }
            else if (finishedIfNotTrue)
            {
                Finish();
            }
        }
    }
}
