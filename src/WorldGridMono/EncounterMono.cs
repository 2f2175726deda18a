/*
 * Builds the scene object for an encounter. PvP portals get a random defender portal prefab and a
 * pvp_flag name tag. Any other type logs a warning and returns null, and so does a failed
 * instantiation.
 */
using System;

using UnityEngine;


using Common.Logger;
using Common.Logger.Printers;
using Common.Logger.Writers;

using WorldGridLogic;
using WorldGridSharedTypes;

namespace WorldGridMono {
    public static class EncounterMono {
        public static GameObject Create(Encounter encounter) {
            GameObject prefab = null;
            string nameTag = string.Empty;
            var encounterType = encounter.EncounterType;

            switch (encounterType) {
                case EncounterType.PVP_PORTAL: {
                    prefab = Data.MetagameData.data.getDefenderPortalPrefab().getRandom();
                    nameTag = "pvp_flag";
                    break;
                }

                default: {
                    Debug.LogWarning(string.Format("Case for {0} not implemented", encounterType));
                    return null;
                }
            }

            var go = default(GameObject);
            if (!MonoGridItem.TryToInstantiate(prefab, out go)) {
                return null;
            }

            // Strips Unity's (Clone) suffix: an instance named Portal(Clone) becomes pvp_flag
            // (Portal).
            go.name = string.Format("{0} ({1})", nameTag, go.name.Replace("(Clone)", string.Empty));
            return go;
        }
    }
}
