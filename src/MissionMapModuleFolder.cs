/*
 * On Awake, makes sure its object has a `UIPanel` with static widgets; `MissionMapGroup` creates
 * it as its Island folder.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class MissionMapModuleFolder : MonoBehaviour
{
    void Awake()
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel == null)
        {
            panel = gameObject.AddComponent<UIPanel>();
        }
        panel.widgetsAreStatic = true;
    }
}
