
/*
 * Instantiates one outline block prefab and orients it. The public overloads differ only in
 * whether extra X and Z tilts are applied. The private one fetches the prefab for the block type
 * and activates it. It gives glow-capable blocks a GridOutlineGlowEffect at zero alpha, resets the
 * rotation and then turns the block about the vertical axis by the rotation value.
 */
using UnityEngine;


using Common.Logger;
using Common.Logger.Writers;
using Common.Logger.Printers;

using WorldGridLogic;
using WorldGridSharedTypes;

namespace WorldGridMono {
    public static class GridOutlineMono {
        public static GameObject Create(OutlineBlockType blockType, BlockRotationType rotation, float xRotation, float zRotation, SharedTypes.SettingType setting) {
            return Create(blockType, rotation, true, xRotation, zRotation, setting);
        }

        public static GameObject Create(OutlineBlockType blockType, BlockRotationType rotation, SharedTypes.SettingType setting) {
            return Create(blockType, rotation, false, 0, 0, setting);
        }

        private static GameObject Create(OutlineBlockType blockType, BlockRotationType rotation, bool rotateXZ, float xAngle, float zAngle, SharedTypes.SettingType setting) {
            GameObject prefab = null;

            if (blockType != OutlineBlockType.NONE) {
                prefab = Data.MetagameData.data.getPrefab(blockType);
            }

            // Only block types in the enum range from LH to ZLTRB inclusive get the glow component
            // and the yaw without the extra half turn.
            bool fillGlow = (blockType >= OutlineBlockType.LH) && (blockType <= OutlineBlockType.ZLTRB);

            var go = default(GameObject);
            if (!MonoGridItem.TryToInstantiate(prefab, out go)) {
                return null;
            }
            go.SetActiveRecursively(true);

            if (fillGlow) {
                GridOutlineGlowEffect glow = go.GetComponent<GridOutlineGlowEffect>();

                if (glow == null) {
                    glow = go.AddComponent<GridOutlineGlowEffect>();
                }

                glow.reset();
            }

            // Rotations build up from zero in order: tilt about X, then Z, then yaw about Y. Each
            // is applied in local space, because Transform.Rotate defaults to Space.Self.
            go.transform.eulerAngles = Vector3.zero;
            if (rotateXZ) {
                go.transform.Rotate(Vector3.right, xAngle);
                go.transform.Rotate(Vector3.forward, zAngle);
            }
            if (fillGlow){
                go.transform.Rotate(Vector3.up, (float) rotation);
            } else { // add some because we need rotate in the other direction to get the same result as other tools
                go.transform.Rotate(Vector3.up, (float) rotation + 180);
            }
            return go;
        }
    }
}
