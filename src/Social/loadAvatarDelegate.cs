/*
 * Receives a loaded avatar texture together with the caller's param object.
 */
namespace Social
{
    using UnityEngine;

    public delegate void loadAvatarDelegate(object param, Texture2D texture);
}
