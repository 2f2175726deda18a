/*
 * Keeps the scene's AudioListener on the main camera and applies the stored sound setting. Awake
 * stores the component as the static instance and sets the global AudioListener.volume from
 * LocalData. Setting isSoundEnabled saves the choice to LocalData and applies it at once.
 */
using Data;
using Veltelix.Common;
using EtherGUI;
using UnityEngine;
using Logic;

[RequireComponent(typeof(AudioListener))]
public class EoAudioListener : MonoBehaviour
{
    #region Statics

    private static EoAudioListener _instance;

    public static EoAudioListener instance
    {
        get { return _instance; }
    }
    
    #endregion // Statics

    #region Public Properties

    public bool isSoundEnabled
    {
        get
        {
            // Reads through to LocalData each time, so the value stays in step with the stored
            // setting.
            return LocalData.Instance.IsSoundEnabled;
        }
        set
        {
            LocalData.Instance.IsSoundEnabled = value;
            _updateState();
        }
    }

    #endregion // Public Properties

    #region Private Methods

    private void _updateState()
    {
        // This global volume is the master volume for all audio, so 0 silences music and one-shots
        // alike.
        AudioListener.volume = LocalData.Instance.IsSoundEnabled ? 1f : 0f;
    }
    
    #endregion //Private Methods

    #region Mono
    

    private void LateUpdate()
    {
        // When no camera is the main camera, the listener stays where it last was.
        if (Camera.main)
        {
            transform.position = Camera.main.transform.position;
            transform.rotation = Camera.main.transform.rotation;
        }
    }

    private void Awake()
    {
        // The last component to run Awake becomes the static instance.
        _instance = this;

        _updateState();
    }
    #endregion // Mono
}
