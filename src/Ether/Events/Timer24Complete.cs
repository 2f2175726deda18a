using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The daily timer ran out, so the consumables' prices were reset.
    /// </summary>
    public class Timer24Complete : EventObjectBase
    {
        public GoodsUpdaterTimer24 timer;

        public Timer24Complete(GoodsUpdaterTimer24 timer)
        {
            this.timer = timer;
        }
    }
}
