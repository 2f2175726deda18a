// The fusion scene ("mg_fusion_scene"), which FusionSceneController.initScene loads additively when the world goes
// to its fusion state: the objects its controller finds in it, with blank art.
using System.Collections.Generic;
using UnityEngine;

public static partial class Program
{
    /// <summary>The fused creatures' places: the base cell in front, the donor cells around it.</summary>
    static readonly Vector3[] s_fusionCells =
    {
        new Vector3(0, 0, 0), new Vector3(-4, 0, 2), new Vector3(-2, 0, 3), new Vector3(2, 0, 3), new Vector3(4, 0, 2),
    };

    /// <summary>
    /// The scene's root (sceneRootObject, which hide destroys) holds the controller on a child, as isActive and
    /// initScene take the root from the controller's parent; the scene's main camera, which the HUD and the cells'
    /// taps project through; the base and donor cell templates that the controller copies into cells, a pedestal
    /// under each (in cell order), a soul and a smoke effect for each donor; the fusion machine with its
    /// animation, the dissolve the donors play, and the drag controller that a long press on a creature stops.
    /// </summary>
    static void FusionScene()
    {
        GameObject root = Inactive("mg_fusion_scene");
        GameObject camera = Child(root, "Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 4, -10);
        camera.transform.LookAt(Vector3.zero);

        List<GameObject> cells = new List<GameObject>();
        List<FusionPedestalController> pedestals = new List<FusionPedestalController>();
        for (int i = 0; i < s_fusionCells.Length; i++)
        {
            GameObject cell = Child(root, i == 0 ? "BaseUnitCell" : "DonorUnitCell" + i);
            cell.transform.position = s_fusionCells[i];
            cell.AddComponent<BoxCollider>();
            cells.Add(cell);
            GameObject pedestal = Child(root, "Pedestal" + i);
            pedestal.transform.position = s_fusionCells[i];
            pedestals.Add(Script<FusionPedestalController>(pedestal));
        }
        GameObject[] souls = new GameObject[cells.Count - 1];
        GameObject[] smokes = new GameObject[cells.Count - 1];
        for (int i = 0; i < souls.Length; i++)
        {
            souls[i] = Child(cells[i + 1], "Soul");
            smokes[i] = Child(cells[i + 1], "Smoke");
        }

        GameObject machine = Child(root, "FusionMachine");
        machine.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial("FusionMachine");
        Animation machineAnimation = machine.AddComponent<Animation>();
        AnimationClip fusionClip = new AnimationClip("fusion", 3f);
        machineAnimation.AddClip(fusionClip, fusionClip.name);

        GameObject scene = Child(root, "FusionScene");
        FusionSceneController controller = scene.AddComponent<FusionSceneController>();
        SetField(controller, "sceneRootObject", root);
        SetField(controller, "_baseUnitCellObj", cells[0]);
        SetField(controller, "_donorUnitCellObjs", cells.GetRange(1, cells.Count - 1));
        SetField(controller, "_unitPedestals", pedestals);
        SetField(controller, "m_souls", souls);
        SetField(controller, "m_smokes", smokes);
        SetField(controller, "_fusionMachine", machine.GetComponent<MeshRenderer>());
        SetField(controller, "animationsToActivate", new[] { machineAnimation });
        SetField(controller, "animationClipsToActivate", new[] { fusionClip });
        SetField(controller, "cutoffShafer", Shader.Find("Dissolve"));
        SetField(controller, "cutoffClip", new AnimationClip("cutoff", 3f));
        SetField(controller, "dissolveMask", BlankTexture("dissolve_mask"));
        Read(controller, typeof(FusionSceneController), scene);
        Script<FusionDragController>(scene);
        root.SetActive(true);
    }
}
