using Logic;
using SharedTypes;

namespace Ether.Events
{
    /// <summary>
    /// A location started in the given setting.
    /// </summary>
    public class LocationStartEventData : EventObjectBase
    {
        public SettingType setting;

        public LocationStartEventData(SettingType setting)
        {
            this.setting = setting;
        }
    }
}
