/*
 * Shows the rate-us prompt window with an image id set when the task is created, and counts each
 * time the prompt is shown.
 */
using Ether;

namespace Logic
{
    class ShowRateUsWindowTask : ShowWindowTask 
    {
        public ShowRateUsWindowTask(string imageId) :
            base (EoUIRoot.get<RateUsWindow>())
        {
            // The image id is stored only when the window lookup gave a RateUsWindow. Otherwise
            // handleTask later logs and removes the task.
            if (_window != null) {
                _window.textureId = imageId;
            } 
        }

        //===========================================================================================
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowRateUsWindowTask));

        /// <summary>
        /// Base window instance cast to RateUsWindow. It is null if missing or of another type.
        /// </summary>
        private RateUsWindow _window
        {
            get { return _windowInstance as RateUsWindow; }
        }
        
        //===========================================================================================
        public override bool canHandle() 
        {
            if(!base.canHandle()) 
            {
                return false;
            }
            return true;
        }
        
        //===========================================================================================
        public override bool handleTask()
        {
            if(_window == null) 
            {
                _log.Error("_window is null, removing the task...");
                return true;
            }
            
            _window.show(UIWindow.WindowMode.Animated, this);

            // Counted each time the window is actually shown, not when the task is created.
            ++UserData.Stats.RateUsState.promptedCount;

            isExecuting = true;
            return false;
        }
    }
}
