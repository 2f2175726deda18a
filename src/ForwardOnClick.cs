/*
 * Passes an OnClick message on to another object; when no receiver is set, the click is dropped.
 */
using UnityEngine;

public class ForwardOnClick : MonoBehaviour {
    public GameObject receiver;

    void OnClick()
    {
        if (receiver != null)
        {
            receiver.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
    }
}
