/*
 * Sets MetagameGui.tutorialShop to toEnable and TutorialShopHelper.tutorialItemBought to its
 * opposite, then finishes; enabling marks the tutorial item as not bought.
 */
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("Changes the state of the shop.")]
    public class EnableTutorialShop : FsmStateAction
    {
        public bool toEnable;

        public override void OnEnter()
        {
            MetagameGui.tutorialShop = toEnable;
            Logic.TutorialShopHelper.tutorialItemBought = !toEnable;
            Finish();
        }
    }
}
