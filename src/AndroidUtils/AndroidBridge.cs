/*
 * Connects Unity code to the Android activity. On first use, Instance() creates a GameObject that
 * survives scene loads and attaches this component to it. It then reads the current activity from
 * UnityPlayer and passes the GameObject's name to the activity through
 * "setUnityCallbackObjectName". Outgoing requests go through Call and CallStatic, which do nothing
 * or return a default value while no activity is known. The public methods that take one string
 * are the incoming callbacks. They turn plugin messages into global event dispatches, billing
 * setup, UI changes or a friend-list upload.
 */
using System;
using System.Collections.Generic;
using Ether.Events;
using EtherGUI;
using Logic;
using MiniJSON;
using static SharedConsts;
using SharedTypes;
using UnityEngine;
using Ether;


namespace AndroidUtils
{
    public class AndroidBridge : MonoBehaviour
    {
        /// <summary>
        /// Name of the onFriendsList callback method; loadPeopleParams passes it to the plugin as
        /// its only argument.
        /// </summary>
        public static string FRIENDS_LIST = "onFriendsList";
        
        /// <summary>
        /// Static, so every AndroidBridge component shares one activity reference; while it is
        /// null, all outgoing calls are skipped.
        /// </summary>
        private static AndroidJavaObject m_unityActivity;
        private static AndroidJavaClass unityPlayerInstance;
        /// <summary>
        /// Set only by CreateInstance; Instance() builds the bridge again whenever this is null.
        /// </summary>
        private static AndroidBridge m_instance;
        
        /// <summary>
        /// Parsed from the count string passed to onApptentiveMessages.
        /// </summary>
        private long ApptentiveMessagesCount;

        public bool CheckGooglePlayVersion()
        {
            return Call<bool>("checkVersions");
        }
        
        /// <summary>
        /// Must run before any bridge method can reach Java; Instance() calls it lazily, so other
        /// code should get the bridge through Instance().
        /// </summary>
        static void CreateInstance()
        {
            unityPlayerInstance = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            if(unityPlayerInstance == null)
            {
                m_unityActivity = null;
                return;
            }
            
            var go          = new GameObject("_AndroidBridge");
            DontDestroyOnLoad(go);
            // Assigned before the activity lookup, so the Instance() call below returns this
            // component instead of calling CreateInstance again.
            m_instance = go.AddComponent<AndroidBridge>();
            m_unityActivity = unityPlayerInstance.GetStatic<AndroidJavaObject>("currentActivity");

            // The callback name is sent only in play mode and only once an activity was found.
            if (Application.isPlaying && m_unityActivity != null)
            {
                m_unityActivity.Call("setUnityCallbackObjectName",Instance().gameObject.name);
            }
        }

        public int getApptentiveUnreadMessagesCount()
        {
            return 0;
        }

        public bool isFacebookClientInstalled()
        {
            return Call<bool>("isFacebookClientInstalled");
        }
        
        /// <summary>
        /// Fire-and-forget form: with no activity the call is dropped without any log, unlike the
        /// generic overload below.
        /// </summary>
        public void Call (string method, params object[] args)
        {
            if(m_unityActivity == null) return;
            m_unityActivity.Call(method, args);
        }

        /// <summary>
        /// Logs a warning and returns default(T) when the activity is missing, so boolean queries
        /// such as CheckGooglePlayVersion read as false before setup.
        /// </summary>
        public T Call <T>(string method, params object[] args)
        {
            if(m_unityActivity == null)
            {
                Debug.LogWarning("Android activity not ready");
                return default(T);
            }
            
            return m_unityActivity.Call<T>(method, args);
        }
        
        /// <summary>
        /// Invoked as a static Java method through the activity object, with the same
        /// missing-activity fallback as Call&lt;T&gt;.
        /// </summary>
        public T CallStatic <T>(string method, params object[] args)
        {
            if(m_unityActivity == null)
            {
                Debug.LogWarning("Android activity not ready");
                return default(T);
            }
            return m_unityActivity.CallStatic<T>(method, args);
        }
        
        public void CallStatic (string method, params object[] args)
        {
            if(m_unityActivity == null) return;
            m_unityActivity.CallStatic(method, args);
        }

        public void onParseObjectId(string objectId)
        {
            // Null or empty ids are ignored, so ParseRegistered is only raised with a real id.
            if (!string.IsNullOrEmpty(objectId))
            {
                GameCore.Session.globalEventSystem.dispatch(new ParseRegistered(objectId));
            }
        }
        
        // Connect to google play with google api client
        public void ConnectGoogleApiClient()
        {
            Call("beginUserInitiatedSignIn");
        }
        
        public void OnSignInSucceed(string message)
        {
            // Success and failure both start billing; the androidBillingInited flag keeps
            // initBilling from running twice.
            if (!GameCore.androidBillingInited) GameCore.initBilling();
        }

        public void OnSignInFailed(string message)
        {
            if (!GameCore.androidBillingInited) GameCore.initBilling();
        }

        public void GooglePlayUpdateRequired(string message)
        {
        }

        public void CheckGoogleQuestsNews()
        {
            Call("checkQuestsNews");
        }

        public void setProgressBarVisible(bool visibility)
        {
            Call("setProgressBarVisible", visibility);
        }
        
        public bool isProgressBarVisible()
        {
            return Call<bool>("isProgressBarVisible");
        }

        public void setProgressBarStyleLarge(bool large)
        {
            Call("setProgressBarStyleLarge", large);
        }

        //called by Android plugin
        public void onQuestNews(string news)
        {
            // Only the exact string "1" means there is news; any other value dispatches false.
            GameCore.Session.globalEventSystem.dispatch(new GoogleQuestsUpdated(news == "1"));
        }
        
        public void onApptentiveMessages(string count)
        {
            // Convert.ToInt64 turns a null string into 0 and throws FormatException on non-numeric
            // text.
            ApptentiveMessagesCount = Convert.ToInt64(count);
        }
        
        public void ShowApptentiveDialog()
        {
            Instance().Call("ShowApptentiveDialog");
        }
        
        public void setFullscreen()
        {
            Instance().Call("ensureFullscreen");
        }
        
        public void onQuestProgress(string news)
        {
            Debug.Log("[GoogleQuests]On google quest progress: " + news);
            // MiniJSON parses whole numbers as long, which is what the (long) casts for progress
            // and target rely on.
            var newInfo = MiniJSON.Json.Deserialize(news) as Dictionary<string, object>;
            if (newInfo.ContainsKey("questId") && newInfo.ContainsKey("progress") && newInfo.ContainsKey("target"))
            {
                Debug.Log("[GoogleQuests]Dispatch event. Progress " + newInfo["progress"]);
                // All three keys must be present; otherwise the else branch only logs the payload,
                // and no event is sent.
                GameCore.Session.globalEventSystem.dispatch(new GoogleQuestProgress((string)newInfo["questId"], (long)newInfo["progress"], (long)newInfo["target"]), true);
            }
            else
            {
                // Builds "key value, " pairs for each entry so that a malformed payload appears in
                // the log.
                string message = String.Empty;
                foreach (var param in newInfo)
                    message += param.Key + " " + param.Value + ", ";
                Debug.Log("[GoogleQuests]Invalid params " + message);
            }
        }
        
        public void GoogleClientApiConnectionFailed()
        {
            var gpsgMenu = EoUIRoot.get<GoogleServicesMenu>();
            // Nothing happens unless the Google services menu is showing; in that case it is
            // closed and a localized auth error message is queued.
            if (gpsgMenu.IsMenuVisible())
            {
                gpsgMenu.HideMenu();
                LogicTasksWrap.queueInfoMessageTask(Veltelix.Common.TextStorage.GetText("gpgs_auth_error_key"));
            }
        }

        // Google store security exception
        public void onSecurityException()
        {
            UnityEngine.Debug.Log("Security exception: Logout ");
            // Disconnect runs only while online; offline, the exception is just logged.
            if (RemoteWebService.IsOnline)
            {
                var socialPlatform = SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM;
                EoUIRoot.get<SocialNetworksWindow>().Disconnect(socialPlatform);
            }
        }
        
        public void onQuestCompleted(string questId)
        {
            GameCore.Session.globalEventSystem.dispatch(new GoogleQuestCompleted(questId));
            // A completed quest may change the news state, so the news check is sent again right
            // after the event.
            CheckGoogleQuestsNews();
        }
        
        public void onQuestClaimed(string questId)
        {
            // Asks the plugin for completed but unclaimed quests again, then rechecks news, as
            // onQuestCompleted does.
            Instance().Call("queryCompletedUnclaimedQuests");
            CheckGoogleQuestsNews();
        }
        
        public void onFriendsList(string friendsIds)
        {
            Debug.Log("[Friends]UpdateFriends");
            // Empty entries are dropped, so "a,,b," gives ["a","b"] and an empty string gives an
            // empty list that is still uploaded.
            var friendsList = new List<String>(friendsIds.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // The list is uploaded under the "gpgs" key; the result callback only logs success or
            // the error status.
            SocialServiceProxy.remoteInstance.UpdateFriendList("gpgs", friendsList, status =>
            {
                if (status == ServerResponseCodes.OK)
                {
                    UnityEngine.Debug.Log("friends updated!");
                }
                else
                {
                    UnityEngine.Debug.LogError("friends update error + " + status);
                }
            });
        }

        /// <summary>
        /// Lazy accessor; if setup has not produced an instance yet, the next call retries
        /// CreateInstance.
        /// </summary>
        public static AndroidBridge Instance()
        {
            if(m_instance == null)
            {
                CreateInstance();
            }
            
            return m_instance;
        }

        /// <summary>
        /// Parameter array for a people-loading call, naming the callback that should receive the
        /// friend ids.
        /// </summary>
        public object[] loadPeopleParams()
        {
            return new object[1] {FRIENDS_LIST};
        }
    }
}
