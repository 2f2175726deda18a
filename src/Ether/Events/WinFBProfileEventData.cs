using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A battle was won against the player with this Facebook profile id.
    /// </summary>
    public class WinFBProfileEventData : EventObjectBase
    {
        public string FBProfile;

        public WinFBProfileEventData(string FBProfile)
        {
            this.FBProfile = FBProfile;
        }
    }
}
