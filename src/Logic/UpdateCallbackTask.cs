/*
 * Runs a given callback once when the task manager handles it, under the common scene-state
 * checks.
 */
using Common.Logger;
using System;

namespace Logic
{

    internal class UpdateCallbackTask : CommonTask
    {

        public delegate void updateCallback();

        private updateCallback _callback;

        private static Logger _log = Logger.get(typeof(UpdateCallbackTask), false);

        protected static bool _executing { get; set; }
        /// <summary>
        /// Backed by a static property, so every instance of this class shares the executing flag.
        /// </summary>
        public override bool isExecuting { get { return _executing; } set { _executing = value; } }

        public UpdateCallbackTask(updateCallback callback) {
            _callback = callback;
        }

        /// <summary>
        /// If base handling reports done, the callback is skipped. Otherwise the callback runs
        /// once, and true is returned even when it was null.
        /// </summary>
        public override Boolean handleTask() {
            if (base.handleTask()) {
                return true;
            }

            if (_callback != null) {
                _callback();
            } else {
                _log.ErrorA("Callback is null");
            }
            return true;
        }

    }

}
