/*
 * Keeps its GameObject alive across scene loads.
 */
using UnityEngine;

public class Unloadable : MonoBehaviour
{

    #region OVERWRITE
    void Awake()
    {
        DontDestroyOnLoad(gameObject.transform.gameObject);
    }
    #endregion
}
