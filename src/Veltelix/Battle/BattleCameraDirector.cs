/*
 * Builds the dotted names of camera tasks for unit swaps and special attacks, and looks those
 * names up in a TweenCam.CameraController. A name starts with "Special Attack Player" for the
 * Agressor side or "Special Attack AI" otherwise, and segments are added after it. For special
 * attacks, a named camera (the override, the ability's CameraName or the ability Id) is taken only
 * when the controller contains that exact task. The rest of the name comes from the caster's
 * position and from the side and column of the cell it faces. GetLookAtTarget works out that cell
 * from the fixed BattlefieldView positions.
 */
using Veltelix.BattleLogic;

namespace Veltelix.Battle
{
    public static class BattleCameraDirector
    {
        /// <summary>
        /// Enum values are turned into their names by the concatenation. For example, an Agressor
        /// unit moving from Left to Right gives "Special Attack Player.Ally.Left.Right".
        /// </summary>
        public static string GetSwapTaskName(UnitSide unitSide, UnitPos currentPosition, UnitPos newPosition, TweenCam.CameraController cameraController)
        {
            string cameraTaskName = "Special Attack";
            if (unitSide == UnitSide.Agressor)
            {
                cameraTaskName += " Player";
            }
            else
            {
                cameraTaskName += " AI";
            }

            cameraTaskName += ".Ally." + currentPosition + "." + newPosition;
            return cameraTaskName;
        }

        /// <summary>
        /// For the Agressor side, overridedPlayerCamera is checked first and wins over the
        /// ability's CameraName. The AI side never reads it. Each candidate name is used only if
        /// cameraController.Contains it, so a missing camera leaves the default name and adds a
        /// suffix.
        /// </summary>
        public static string GetSpecialAttackTaskName(Unit caster, TweenCam.CameraController cameraController, string overridedPlayerCamera)
        {
            // определяем по умолчанию
            string cameraTaskName = cameraTaskName = "Special Attack";

            // Decides which ending the name gets below. If set, it gets the caster position plus
            // the look-at column. If not, it gets the Aoe form or the target form.
            bool unitCameraFound = false;

            if (caster.Side == UnitSide.Agressor)
            {
                cameraTaskName += " Player";
                // если камера переопределена
                if (overridedPlayerCamera != string.Empty)
                {
                    string newCameraTaskName = string.Format("{0}.{1}", cameraTaskName, overridedPlayerCamera);
                    // When the controller lacks the task, a warning naming the ability is logged,
                    // and the name stays "Special Attack Player".
                    if (cameraController.Contains(newCameraTaskName))
                    {
                        cameraTaskName = newCameraTaskName;
                        unitCameraFound = true;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(string.Format("Overrided camera '{0}' not found. Ability {1}", newCameraTaskName, caster.SpecialAbility.Name));
                    }
                }
                else if (caster.SpecialAbility.AbilityData.CameraName != string.Empty)
                {
                    string newCameraTaskName = string.Format("{0}.{1}", cameraTaskName, caster.SpecialAbility.AbilityData.CameraName);
                    if (cameraController.Contains(newCameraTaskName))
                    {
                        cameraTaskName = newCameraTaskName;
                        unitCameraFound = true;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(string.Format("Camera '{0}' not found. Ability {1}", newCameraTaskName, caster.SpecialAbility.Name));
                    }
                }
                else
                {
                    // то по id проверяем есть ли у юнита своя камера для спешала
                    string newCameraTaskName = string.Format("{0}.{1}", cameraTaskName, caster.SpecialAbility.Id);
                    // In this player branch, a found Id camera replaces the name but leaves
                    // unitCameraFound false. The Aoe or target ending is therefore still added,
                    // e.g. "Special Attack Player.<Id>.Aoe.<position>".
                    if (cameraController.Contains(newCameraTaskName))
                    {
                        cameraTaskName = newCameraTaskName;
                    }
                }
            }
            else
            {
                cameraTaskName += " AI";

                if (caster.SpecialAbility.AbilityData.CameraName != string.Empty)
                {
                    string newCameraTaskName = string.Format("{0}.{1}", cameraTaskName, caster.SpecialAbility.AbilityData.CameraName);
                    if (cameraController.Contains(newCameraTaskName))
                    {
                        cameraTaskName = newCameraTaskName;
                        unitCameraFound = true;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(string.Format("Camera '{0}' not found. Ability {1}", newCameraTaskName, caster.SpecialAbility.Name));
                    }
                }
                else
                {
                    // то по id проверяем есть ли у юнита своя камера для спешала
                    string newCameraTaskName = string.Format("{0}.{1}", cameraTaskName, caster.SpecialAbility.Id);
                    // Unlike the player branch, a found Id camera here does set unitCameraFound.
                    if (cameraController.Contains(newCameraTaskName))
                    {
                        cameraTaskName = newCameraTaskName;
                        unitCameraFound = true;
                    }
                }
            }

            string lookSide = string.Empty;
            string lookPos = string.Empty;
            // The bool result is not read. side defaults to "Aoe" and pos to empty when the
            // look-at point matches none of the six cells.
            GetLookAtTarget(caster, out lookSide, out lookPos);

            // Example: an AI caster at Left with found camera "X", looking at the Agressor's
            // Center cell, gives "Special Attack AI.X.Left.Center".
            if (unitCameraFound == true)
            {
                // для властелинов
                cameraTaskName += "." + caster.Position;
                if (!string.IsNullOrEmpty(lookPos))
                {
                    cameraTaskName += "." + lookPos;
                }
            }
            else
            {
                // The ability's AoeCamera flag forces the ".Aoe.<position>" ending even when a
                // target cell was resolved.
                if (caster.SpecialAbility.AbilityData.AoeCamera == true)
                {
                    // аое камера
                    cameraTaskName += ".Aoe." + caster.Position;
                }
                else if (!string.IsNullOrEmpty(lookSide))
                {
                    // таргет камера
                    cameraTaskName = cameraTaskName + "." + lookSide + "." + caster.Position;
                    // lookPos is empty only when no cell matched. In that case lookSide is "Aoe",
                    // so the name ends ".Aoe.<position>", the same as the AoE camera form.
                    if (!string.IsNullOrEmpty(lookPos))
                    {
                        cameraTaskName += "." + lookPos;
                    }
                }
                else
                {
                    // если таргет не указан, то вызываем аое камеру
                    cameraTaskName += ".Aoe." + caster.Position;
                }
            }

            return cameraTaskName;
        }

        /// <summary>
        /// Compares the unit's LookAtPosition with the six WorldPos slots using Vector3 equality.
        /// Row 1 holds the Agressor cells and row 0 the other side; columns 0, 1 and 2 map to Left,
        /// Center and Right. side becomes "Ally" when the matched row is the unit's own and "Enemy"
        /// otherwise. The method returns false only for a null unit.
        /// </summary>
        private static bool GetLookAtTarget(Unit unit, out string side, out string pos)
        {
            side = "Aoe";
            pos = string.Empty;
            if (unit == null) return false;

            UnityEngine.Vector3 lAT = unit.LookAtPosition;
            if (lAT == BattlefieldView.WorldPos[1, 0])
            {
                // Row 1 is the Agressor row, so an Agressor unit looking here faces an ally.
                side = unit.Side != UnitSide.Agressor ? "Enemy" : "Ally";
                pos = "Left";
            }
            else if (lAT == BattlefieldView.WorldPos[1, 1])
            {
                side = unit.Side != UnitSide.Agressor ? "Enemy" : "Ally";
                pos = "Center";
            }
            else if (lAT == BattlefieldView.WorldPos[1, 2])
            {
                side = unit.Side != UnitSide.Agressor ? "Enemy" : "Ally";
                pos = "Right";
            }
            else if (lAT == BattlefieldView.WorldPos[0, 0])
            {
                // Row 0 is the Defender row, so the Ally/Enemy test compares against Defender
                // here.
                side = unit.Side != UnitSide.Defender ? "Enemy" : "Ally";
                pos = "Left";
            }
            else if (lAT == BattlefieldView.WorldPos[0, 1])
            {
                side = unit.Side != UnitSide.Defender ? "Enemy" : "Ally";
                pos = "Center";
            }
            else if (lAT == BattlefieldView.WorldPos[0, 2])
            {
                side = unit.Side != UnitSide.Defender ? "Enemy" : "Ally";
                pos = "Right";
            }
            return true;
        }
    }
}
