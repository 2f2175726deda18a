/*
 * Shows the Google quest reward window for a reward, unless the player has already claimed that
 * quest. If so, the claim is sent to the Google Play plugin again and the window is skipped. The
 * window is looked up and filled with the reward, request task and image id when the task is
 * created.
 */
using System;
using Ether;
using UnityEngine;


namespace Logic
{
	class ShowGoogleQuestsRewardTask : ShowWindowTask 
	{
		public ShowGoogleQuestsRewardTask(SharedTypes.GoogleQuestReward r, GoogleQuestsRewardsBundleRequestLogicTask task) :
			base (EoUIRoot.get<GoogleQuestRewardWindow>())
		{
			// The window is filled in at construction. If the lookup returned no window, the task
			// only logs here, and handleTask removes it later.
			if (_window != null) {
				_window.reward = r;
				_window.RequestTask = task;
				_window.imageUrl = r.imageLinkId;
			} else {
				Debug.Log ("[GoogleQuests] window is null");
			}
		}

        //===========================================================================================
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowRateUsWindowTask));

        /// <summary>
        /// The base class's window instance cast to the reward window type. It is null if the
        /// instance is missing or of another type.
        /// </summary>
        private GoogleQuestRewardWindow _window
        {
            get { return _windowInstance as GoogleQuestRewardWindow; }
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
                
			// An already claimed quest is claimed again through the plugin, and the task finishes
			// without showing anything.
			if (UserData.Stats.ClaimedQuests.Contains (_window.reward.questId)) {
				Social.GooglePlaySocialPlugin.claimQuest (_window.reward.questId);
				Debug.Log ("[GoogleQuests] quest is already claimed");
			} else {	
				// Passes this task to the window and stays busy. Returning false leaves the task
				// in place.
				_window.show (UIWindow.WindowMode.Animated, this);
				isExecuting = true;
				return false;
			}

			return true;
        }


	}
}
