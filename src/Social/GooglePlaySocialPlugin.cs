/*
 * Implements IBasicSocialPlugin for Google Play Games by forwarding calls by method name to the
 * Android side through AndroidBridge. Sign-in, player data, scores, achievements and the native
 * windows are all bridge calls. The constructor subscribes to global game events: mission, event
 * and PvP wins submit Play Games events, and quest completions enter the reward flow. In that
 * flow, CompletedQuest queues a reward bundle request task whose completion handler is onComplete,
 * which matches the quest id against the bundle and queues a reward window task. CheckVersion and
 * CheckLogin gate features by queuing info messages when Play services are outdated or the player
 * is not signed in.
 */
using System;

using AndroidUtils;
using Veltelix.Common;
using UnityEngine;
using EtherGUI;

using Logic;


namespace Social
{
	public class GooglePlaySocialPlugin : IBasicSocialPlugin
    {
        /// <summary>
        /// Selects which native screen ShowGooglePlayWindow opens.
        /// </summary>
        public enum GooglePlayWindow
        {
            ACHIEVEMENTS_WINDOW,
            LEADERBOARDS_WINDOW,
            QUESTS_WINDOW
        }

        /// <summary>
        /// Each new instance registers another full set of global event listeners.
        /// </summary>
        public GooglePlaySocialPlugin()
        {
            Debug.Log("GooglePlaySocialPlugin");
            initEvents();
        }

        public void Auth()
        {
            AndroidBridge.Instance().Call("beginUserInitiatedSignIn");
        }

        public void Update()
        {
            LoadPeople();
        }

        /// <summary>
        /// Asks the Android side every time; no sign-in state is kept here.
        /// </summary>
        public bool AuthFailed()
        {
            bool failed = AndroidBridge.Instance().Call<bool>("signInFailed");
            return failed;
        }

        /// <summary>
        /// Synchronous. In the bridge's array, element 0 is taken as the name and element 1 as the
        /// id, while element 2 is only logged; photo is always left empty.
        /// </summary>
        public void GetPlayerData(getUserDataDelegate callback, getUserDataErrorDelegate errorCallback)
        {
            SocialNetworkUserData data = new SocialNetworkUserData();
            string[] resp = new string[3];
            Debug.Log("GPGS: calling");
            resp = AndroidBridge.Instance().Call<string[]>("getPlayerData");
            Debug.Log("GPGS " + resp[0] + " " + resp[1] + " " + resp[2]);
            data.sn_uid = resp[1];
            data.name = resp[0];
            data.photo = string.Empty;
            if (callback != null)
            {
                callback(data);
            }
        }

        private string completedQuest;

        /// <summary>
        /// Play Games event ids sent through submitEvent; both PvP victory kinds submit
        /// KEY_WIN_PVP.
        /// </summary>
        private static string KEY_COMPLETE_MISSION = "YOUR_GPGS_EVENT_ID_COMPLETE_MISSION";
        private static string KEY_WIN_PVP = "YOUR_GPGS_EVENT_ID_WIN_PVP";
        private static string KEY_COMPLETE_EVENT = "YOUR_GPGS_EVENT_ID_COMPLETE_EVENT";

        protected SharedTypes.GoogleQuestReward reward;

        /// <summary>
        /// A completed quest creates and queues a reward request task until a bundle has loaded;
        /// later quests reuse the loaded bundle through onComplete.
        /// </summary>
        public void CompletedQuest(Ether.Events.GoogleQuestCompleted data)
        {
            string id = data.questId;
            // A task whose bundle is still null, whether loading or not, is replaced by a new task
            // for this quest.
            if (_gqRewardsRequestTask == null || _gqRewardsRequestTask.rewardBundle == null)
            {
                _gqRewardsRequestTask = new GoogleQuestsRewardsBundleRequestLogicTask(onComplete);
                _gqRewardsRequestTask.completedQuest = id;
                GameCore.Session.TaskManager.addTask(_gqRewardsRequestTask);
            }
            else
            {
                onComplete(_gqRewardsRequestTask, id);
            }
            
        }
        
        public static void OpenPlayServiceInPlayMarket()
        {
            Application.OpenURL("market://details?id=com.google.android.gms");
        }
        
        /// <summary>
        /// Returns false immediately when the bridge reports outdated services, after queuing a
        /// message whose action opens that store page.
        /// </summary>
        public static bool CheckVersion()
        {
            Debug.Log("Check version");
            if (!AndroidBridge.Instance().CheckGooglePlayVersion())
            {
                LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("Social_GooglePlayUpdateRequired"), string.Empty, string.Empty, OpenPlayServiceInPlayMarket);
                return false;
            }
            else
            {
                return true;
            }
        }
        
        /// <summary>
        /// Runs the version check first, then requires the "gpgs" network status to be OK.
        /// Otherwise it queues a message whose action opens the social networks window and starts a
        /// login, and returns false.
        /// </summary>
        public bool CheckLogin(Action onRelogin = null)
        {
            if (!CheckVersion())
                return false;
            string networkName = "gpgs";
            if (GameCore.Session.SocialManager.GetNetworkStatus(networkName) != NetworkStatus.OK)
            {
                LogicTasksWrap.queueInfoMessageTask(
                    TextStorage.GetText("Social_GooglePlayLoginRequired"),
                    string.Empty, string.Empty,
                    delegate()
                    {
                        EoUIRoot.get<SocialNetworksWindow>().setContent();
                        EoUIRoot.get<SocialNetworksWindow>().GCLogin();
                    });
                
                return false;
            }
            return true;
        }

        private void initEvents()
        {
            GameCore.Session.globalEventSystem.addListener<Ether.Events.MissionCompliteEventData>(
                submitMissionComplete);
            GameCore.Session.globalEventSystem.addListener<Ether.Events.EventCompliteEventData>(
                submitEventComplete);
            GameCore.Session.globalEventSystem.addListener<Ether.Events.APVPRevengeVictoryEventData>(
                submitEnemyDefeatedRevenge);
            GameCore.Session.globalEventSystem.addListener<Ether.Events.APVPAttackVictoryEventData>(
                submitEnemyDefeatedAttack);
            GameCore.Session.globalEventSystem.addListener<Ether.Events.GoogleQuestCompleted>(
                CompletedQuest);
        }

        /// <summary>
        /// Besides opening the native quests screen, asks the Android side for completed but
        /// unclaimed quests.
        /// </summary>
        public static void showQuests()
        {
            AndroidBridge.Instance().Call("ShowQuests");			
            RequestCompletedQuest();
        }

        public static void submitEvent(String eventId)
        {
            AndroidBridge.Instance().Call("SubmitGoogleEvent", eventId);
        }

        /// <summary>
        /// The event data is ignored; the null default also allows direct calls.
        /// </summary>
        public static void submitMissionComplete(Ether.Events.MissionCompliteEventData event_data=null)
        {	
            submitEvent(KEY_COMPLETE_MISSION);
        }

        public static void submitEventComplete(Ether.Events.EventCompliteEventData event_data=null)
        {
            submitEvent(KEY_COMPLETE_EVENT);
        }

        public static void submitEnemyDefeatedRevenge(Ether.Events.APVPRevengeVictoryEventData event_data=null)
        {
            submitEvent(KEY_WIN_PVP);
        }

        public static void submitEnemyDefeatedAttack(Ether.Events.APVPAttackVictoryEventData event_data=null)
        {
            submitEvent(KEY_WIN_PVP);
        }

        /// <summary>
        /// Kept so that a loaded reward bundle is reused for later quest completions.
        /// </summary>
        private GoogleQuestsRewardsBundleRequestLogicTask _gqRewardsRequestTask;
        
        private SocialNetworkTask _task;

        ShowWindowTask connectionInProggressTask;

        /// <summary>
        /// Does nothing if the task, its bundle or the bundle's reward list is null. Otherwise it
        /// shows the first reward whose questId equals the given id, e.g. questId "q2" with rewards
        /// for q1 and q2 shows q2's. If a ShowGoogleQuestsRewardTask is already executing at
        /// HIGH_PRIORITY, the match is dropped rather than queued.
        /// </summary>
        public void onComplete(GoogleQuestsRewardsBundleRequestLogicTask task, string questId)
        {
            if (task == null)
            {
                Debug.Log("[GoogleQuests] task == null");
                return;
            }
            if (task.rewardBundle == null)
            {
                Debug.Log("[GoogleQuests] task.rewardBundle == null");
                return;
            }
            if (task.rewardBundle.QuestsRewards == null)
            {
                Debug.Log("[GoogleQuests] task.rewardBundle.QuestsRewards == null");
                return;
            }
            
            foreach (SharedTypes.GoogleQuestReward questReward in task.rewardBundle.QuestsRewards)
            {
                if (questId == questReward.questId)
                {
                    if (!GameCore.Session.TaskManager.hasExecutingTask<ShowGoogleQuestsRewardTask>(LogicTask.HIGH_PRIORITY))
                    {
                        GameCore.Session.TaskManager.addTask(new ShowGoogleQuestsRewardTask(questReward, task));
                    }
                    return;
                }
            }
            Debug.Log("[GoogleQuests] no rewards for quest");
        }

        public static void claimQuest(string questId)
        {
            AndroidBridge.Instance().Call("claimQuest", questId);
        }
		
		public static void RequestCompletedQuest()
		{
			AndroidBridge.Instance().Call("queryCompletedUnclaimedQuests");
			AndroidBridge.Instance().CheckGoogleQuestsNews();
		}
		
		public void Logout()
		{
			AndroidBridge.Instance().Call("signOut");
		}
		
		public bool IsSessionValid()
		{
			return AndroidBridge.Instance().Call<bool>("isSignedIn");
		}

        static private void _AchievmentsList ()
        {
            AndroidBridge.Instance().Call("ShowAchievments");
        }

        static private void _ScoreList (string boardId)
        {
            AndroidBridge.Instance().Call("ShowScore", boardId);
        }

        static private void _LeaderboardsList ()
        {
            AndroidBridge.Instance().Call("ShowLeaderboards");
        }
        
        public static void ShowGooglePlayWindow (GooglePlayWindow window)
        {
            _showGPWindow(window);
        }
		
        /// <summary>
        /// Only the quests window also logs an analytics event before opening.
        /// </summary>
        static private void _showGPWindow (GooglePlayWindow window)
        {
            switch (window)
            {
                case (GooglePlayWindow.ACHIEVEMENTS_WINDOW):
                    _AchievmentsList ();
                    break;

                case (GooglePlayWindow.LEADERBOARDS_WINDOW):
                    _LeaderboardsList ();
                    break;

                case (GooglePlayWindow.QUESTS_WINDOW):
                    Kontagent.InterfaceLog.OnGoogleQuestButton();
                    showQuests ();
                    break;
            }
        }
		
		public void LoadPeople()
		{
			AndroidBridge.Instance().Call("LoadPeople", AndroidBridge.Instance().loadPeopleParams());
		}

		public void ReportScore(LeaderboardData ld, long score)
		{
			// The long score is cast to int, which in the default unchecked context wraps large
			// values, e.g. 3000000000 becomes -1294967296.
			AndroidBridge.Instance().Call("ReportScore", ld.GPGSId, (int)score);
		}

		public void UnlockUchievment(AchievementData ad)
		{
		    // Without a signed-in session the unlock is only logged and is not retried.
		    if(IsSessionValid())
		    {
		        Debug.Log("[CurDbg]Unlocking achievment on GPGS");
		        if(!string.IsNullOrEmpty(ad.GPGSId))
		            AndroidBridge.Instance().Call("UnlockAchievment", ad.GPGSId);
		        else
		            Debug.LogWarning("[Achievments]Android id is null or empty");
		    }
		    else   
		        Debug.LogError(" Can't unlock achievment on GPGS: Invalid session");
		}
    }
}
