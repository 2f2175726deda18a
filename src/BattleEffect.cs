/*
 * Spawns battle visual effects and offers helpers for facing direction and pop-up text.
 * Instantiate takes an effect from the ability effects pool when one exists, and otherwise loads
 * and instantiates the prefab. It then parents the effect under the Effects scene folder, sets its
 * scale, adds EffectPlayOnce, applies the sound volume and, if asked, moves it to another layer.
 * GetVectorForward reuses one helper GameObject across calls.
 */
using System;
using UnityEngine;
using Veltelix.Common;

public static class BattleEffect
{
    /// <summary>
    /// Created on first use by GetVectorForward and kept for all later calls, so no object is made
    /// per query.
    /// </summary>
    static GameObject m_forwardCalc = null;

    /// <summary>
    /// When false, Instantiate returns null for every request.
    /// </summary>
    public static bool Enabled = true;

    public static Vector3 GetVectorForward(Vector3 position, Vector3 lookAtPosition)
    {
        if (m_forwardCalc == null)
        {
            m_forwardCalc = new GameObject("Forward Calc");
        }

        m_forwardCalc.transform.position = position;

        // LookAt turns the helper toward the target, so forward becomes the unit direction from
        // position to lookAtPosition.
        m_forwardCalc.transform.LookAt(lookAtPosition);

        return m_forwardCalc.transform.forward;
    }

    public static GameObject Instantiate(string prefabName, Vector3 position,
        Quaternion rotation, Vector3 localScale, float effectSoundVolume = 1, string layer = "Default")
    {
        if (string.IsNullOrEmpty(prefabName) || !Enabled)
        {
            return null;
        }

        GameObject obj = null;
        if (EtherWorldCore.AbilityEffectsPool != null)
        {
            obj = EtherWorldCore.AbilityEffectsPool.CreateFromPool(prefabName, position, rotation);
        }
        else
        {
            UnityEngine.Object prefab = DataLoader.LoadAbilityEffect(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Load ability effect " + prefabName + " failed");
                return null;
            }
            obj = (GameObject)UnityEngine.Object.Instantiate(prefab, position,
                rotation);
        }

        if (obj == null)
        {
            Debug.LogError("Instantiate " + prefabName + " failed");
            return null;
        }

        // Pooled and freshly loaded objects get the same parent, scale and play-once component.
        obj.transform.parent = SceneFolder.Get("Effects");
        obj.transform.localScale = localScale;
        obj.AddComponent<EffectPlayOnce>();

        SoundPlayer effectSoundPlayer = obj.GetComponent<SoundPlayer>();
        if (effectSoundPlayer != null)
        {
            effectSoundPlayer.Volume = effectSoundVolume;
        }

        if (layer != "Default")
        {
            Logic.LoadSceneTask.ChangeLayersRecursively(obj.transform, layer);
        }

        return obj;
    }

    public static void ShowWowText(string text, WowTextEffect.Mode mode, Color color)
    {
        if (CameraController.IsFreeMove)
            return;
        EoUIRoot.get<WowTextEffect>().show(mode, text, color);
    }
}
