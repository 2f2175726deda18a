using UnityEngine;

namespace Ether
{
    /// <summary>
    /// The world's own touch input: the UI-kit event camera on the world camera, which hands taps
    /// to the buildings and other objects on the island.
    /// </summary>
    public static class EtherWorldUI
    {
        /// <summary>
        /// Turns the world's touch input on or off; false, and nothing changed, while the world
        /// camera or its event camera is not there yet.
        /// </summary>
        public static bool EnableInput(bool enable)
        {
            if (MetagameGui.MainCamera == null)
            {
                return false;
            }
            UICamera eventCamera = MetagameGui.MainCamera.GetComponent<UICamera>();
            if (eventCamera == null)
            {
                return false;
            }
            eventCamera.enabled = enable;
            return true;
        }
    }
}
