/*
 * Chooses graphics features for the running device. A static table maps device-model substrings to
 * a bitmask of allowed features. ManageGraphicsFeatures looks up SystemInfo.deviceModel in that
 * table and sets the static isShadowsEnabled and isDofEnabled flags, turning all features on for
 * desktop players and the Windows editor and zeroing the shadow distance when shadows stay off. It
 * does nothing while the arena uses a 2D shot. Separate helpers switch Unity's quality level
 * between the two indices named in EoQualitySettings.
 */
using UnityEngine;
using System.Collections.Generic;
using Social;
using SharedTypes;
using Ether.Events;
using System;
using Logic;
using Common;

public class QualityManager : MonoBehaviour
{
    /// <summary>
    /// Bit flags meant to be combined with |; a device with both features has the value 3.
    /// </summary>
    public enum GraphicFeaturesFlags
    {
        NONE = 0,
        CHARACTER_DEPTH_SHADOWS = 1,
        DOF_512x512 = 2
    };

    /// <summary>
    /// The enum values 0 and 1 are used directly as Unity quality-level indices, so the project's
    /// quality settings list must keep this order.
    /// </summary>
    private enum EoQualitySettings
    {
        LOW_QUALITY,
        HIGH_QUALITY
    };

    /// <summary>
    /// Keys are tested as substrings of SystemInfo.deviceModel, not as exact model names.
    /// </summary>
    private static Dictionary<string, GraphicFeaturesFlags> _devicesToFeaturesMap;

    public static bool isShadowsEnabled;
    public static bool isDofEnabled;

    static QualityManager()
    {
        _devicesToFeaturesMap =
            new Dictionary<string, GraphicFeaturesFlags>()
            {
                {"iPad3,4", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad3,5", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad3,6", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad4,1", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad4,2", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad4,4", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad4,5", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad4,7", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad4,8", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad4,9", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad5,3", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPad5,4", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},

                {"iPhone5,1", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS},
                {"iPhone5,2", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS},
                {"iPhone5,3", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS},
                {"iPhone5,4", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS},
                {"iPod5,1", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS},

                //IPHONE 5S (6,1 | 6,2)
                {"iPhone6,1", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPhone6,2", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},

                //IPHONE 6 (7,2)
                //IPHONE 6 PLUS (7,1)
                {"iPhone7,1", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"iPhone7,2", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},

                {"samsung GT-I9500", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"samsung GT-I9300", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},
                {"SM-N9005", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS},
                {"LGE Nexus 4", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512},

                //TEST ANDROID DEVICES
                {"NVIDIA SHIELD", GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS | GraphicFeaturesFlags.DOF_512x512}
            };

        // Both flags start off and are set only by ManageGraphicsFeatures; nothing in this class
        // clears them again.
        isShadowsEnabled = false;
        isDofEnabled = false;
    }

    /// <summary>
    /// Builds a multi-line text of the device model, GPU name, vendor and fill rate, CPU count and
    /// CPU type from SystemInfo, for logging or display.
    /// </summary>
    public static string GetDeviceInfoStr()
    {
        return string.Format(@"deviceModel : {0}
            gpu name : {1}
            gpu vendor: {2}
            gpu fillrate : {3}
            cpu count : {4}
            cpu name : {5}
            ", SystemInfo.deviceModel, SystemInfo.graphicsDeviceName,
            SystemInfo.graphicsDeviceVendor,
            SystemInfo.graphicsPixelFillrate,
            SystemInfo.processorCount,
            SystemInfo.processorType);
    }

    /// <summary>
    /// Returns the flags of the first key in dictionary enumeration order that occurs anywhere in
    /// deviceModel, or NONE if no key matches.
    /// </summary>
    public static GraphicFeaturesFlags GetAllowedGraphicsFeaturesForDevice(string deviceModel, string gpuName)
    {
        foreach (var device in _devicesToFeaturesMap)
        {
            if (deviceModel.Contains(device.Key))
            {
                return device.Value;
            }
        }
        return GraphicFeaturesFlags.NONE;
    }

    public static void EnableHighQualityGraphics()
    {
        QualitySettings.SetQualityLevel((int)EoQualitySettings.HIGH_QUALITY);
    }

    public static void EnableLowQualityGraphics()
    {
        QualitySettings.SetQualityLevel((int)EoQualitySettings.LOW_QUALITY);
    }

    /// <summary>
    /// The flags are only ever set to true here, so calling this again can enable features but
    /// never disable them.
    /// </summary>
    public static void ManageGraphicsFeatures()
    {
        Debug.LogWarning("Managing graphics features...");

        // In 2D-shot arena mode the flags and shadow distance are left exactly as they are.
        if (Logic.LoadSceneTask.Using2dShotForArena) return;

        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.LogWarning("Editor detected - enabling all features...");
            isDofEnabled = true;
            isShadowsEnabled = true;
            return;
        }

        var graphicsFeaturesForDevice = GetAllowedGraphicsFeaturesForDevice(
            SystemInfo.deviceModel,
            SystemInfo.graphicsDeviceName);

        // For a model containing "iPhone5,2" the mask is CHARACTER_DEPTH_SHADOWS only, so this
        // branch enables shadows and the DOF branch below does not run.
        if ((graphicsFeaturesForDevice & GraphicFeaturesFlags.CHARACTER_DEPTH_SHADOWS) != 0)
        {
            isShadowsEnabled = true;

            Debug.LogWarning("Shadows enabled");
        }

        if ((graphicsFeaturesForDevice & GraphicFeaturesFlags.DOF_512x512) != 0)
        {
            isDofEnabled = true;

            Debug.LogWarning("Dof enabled");
        }

        // Zeroing the shadow distance stops Unity from drawing shadows when the device isn't
        // allowed character shadows.
        if (!isShadowsEnabled)
        {
            QualitySettings.shadowDistance = 0;
        }
    }
}
