/*
 * Waits for a new building to appear in the metagame location and then focuses the first building
 * in the list. OnEnter records the current building count. Each update compares the count against
 * it and, when it has grown, shows the focus widget on buildings[0] and sends the effect's click
 * to that building's BuildingController.
 */
using HutongGames.PlayMaker;
using UnityEngine;

using Logic;
using System.Collections.Generic;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class FocusBuilding : FsmStateAction
    {
        
        
        public float scale = 1f;
        public bool blackout = true;
        public Vector2 offset = Vector2.zero;
        public FocusEffectType type = FocusEffectType.Push3;
        private int currnetBuildingCount;
        public override void OnEnter()
        {
            currnetBuildingCount = MetagameLocation.GetAllBuildingObjects().Count;
        }

        public override void OnUpdate()
        {
            if (Focus())
                Finish();
        }

        private bool Focus()
        {
            List<GameObject> buildings = MetagameLocation.GetAllBuildingObjects();
            // Only growth counts: after removals the stored count stays higher, so more buildings
            // must be added before focus happens. The focused object is index 0, which need not be
            // the new building.
            if (currnetBuildingCount < buildings.Count)
            {
                currnetBuildingCount = buildings.Count;
                FocusWidget focusWidget = EoUIRoot.@get<FocusWidget>();
                focusWidget.show(UIWindow.WindowMode.Animated);
                FocusEffect effect = focusWidget.SetGameObject(buildings[0], type, null);
				BuildingController buildingController = buildings[0].GetComponent<BuildingController>();
                if (effect)
                {
                    effect.SetScale(scale);
                    effect.BlackoutEnabled = blackout;
                    effect.onClick = delegate {
						// The controller may be missing or destroyed by the time of the click,
						// hence the check.
						if(buildingController){
							buildingController.OnClick();
						}
					};
                }
                return true;
            }
            return false;
        }
    }
}
