/*
 * Creates the scene object for a building id and terrain. It looks up the building data, picks the
 * prefab description for that terrain, and either loads a house prefab or takes a random blue
 * vortex prefab. It then instantiates the prefab, names it after the id and turns it 180 degrees
 * about the vertical axis. Each failed step logs an error and returns null.
 */
using UnityEngine;

using WorldGridLogic;

using Common.Logger;


namespace WorldGridMono {
    public static class BuildingMono {
        public static GameObject Create(int buildingId, SharedTypes.TerrainType terrain) {
            GameObject prefab = GetPrefab(buildingId, terrain);
            if (prefab == null) {
                return null;
            }

            GameObject go = null;
            if (!MonoGridItem.TryToInstantiate(prefab, out go)) {
                Debug.LogError("Couldn't instantiate {0}", prefab);
                return null;
            }

            // For example, id 12 gives the name Building_12.
            go.name = string.Format("Building_{0}", buildingId);
            go.transform.localRotation = Quaternion.Euler(180f * Vector3.up);
            return go;
        }

        /// <summary>
        /// houseId is the same building id that was passed to Create.
        /// </summary>
        private static GameObject GetPrefab(int houseId, SharedTypes.TerrainType terrain) {
            BuildingData data = BuildingData.Get(houseId);
            if (data == null) {
                Debug.LogError("Building data not found, id=" + houseId);
                return null;
            }

            BuildingData.PrefabDescription prefabDesc = data.GetPrefabDescription(terrain);
            if (prefabDesc == null) {
                Debug.LogError("Building is not defined for terrain, buildingId=" + houseId + "; terrain=" + terrain);
                return null;
            }

            switch (prefabDesc.PType) {
            case BuildingData.PrefabDescription.Type.Normal:
                return DataLoader.LoadHouse(prefabDesc.Prefab) as GameObject;
            case BuildingData.PrefabDescription.Type.BlueVortex:
                // A random pick on each call, so the same id can yield different portal looks.
                return Data.MetagameData.data.getAgressorPortalPrefab().getRandom();
            default:
                Debug.LogError("Couldn't get the prefab for the building type, buildingId=" + houseId + "; prefabType=" + prefabDesc.PType);
                return null;
            }
        }
    }
}
