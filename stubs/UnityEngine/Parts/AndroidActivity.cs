// Stand-in for the game's Android activity (the Java side of the game, with the Google Play Games sign-in in it),
// which is not here. It keeps what the game tells it and answers from that: the screen's height, the progress
// spinner, and the Google Play Games sign-in of the one stand-in user that GOOGLE_PLAY_USER_ID and
// GOOGLE_PLAY_USER_NAME name, refused while no id is set. Google Play services are there and up to date. The
// signed-in user has completed the Google Play quests that GOOGLE_PLAY_COMPLETED_QUESTS names (ids, comma
// separated) and claims each once: the claims are kept with the user, outside the device's folders (in
// GOOGLE_PLAY_DATA_PATH, else a folder under the system temp folder), as the platform keeps them between runs and
// on every device. The achievements the game unlocks and the best score it reports to each
// leaderboard are recorded and logged. The local notifications the game sets are kept by their tag until it
// cancels them, and logged. A result reaches the game as the Java side sends it, a message to the
// object the game named for its callbacks. Other calls are kept and answer nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>The game's activity: UnityPlayer.currentActivity.</summary>
    public sealed class AndroidActivity : AndroidJavaObject
    {
        public static readonly AndroidActivity Current = new AndroidActivity();

        /// <summary>The Google Play Games user that a sign-in signs in; none while the id is empty.</summary>
        public static string GooglePlayUserId = Environment.GetEnvironmentVariable("GOOGLE_PLAY_USER_ID");
        public static string GooglePlayUserName = Environment.GetEnvironmentVariable("GOOGLE_PLAY_USER_NAME");

        /// <summary>The Google Play quests the user has completed.</summary>
        public static readonly List<string> CompletedQuests = new List<string>(
            (Environment.GetEnvironmentVariable("GOOGLE_PLAY_COMPLETED_QUESTS") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>Where the platform keeps its users' data (their quest claims): env GOOGLE_PLAY_DATA_PATH, else a folder under the system temp folder.</summary>
        public static string DataPath = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GOOGLE_PLAY_DATA_PATH"))
            ? Path.Combine(Path.GetTempPath(), "GooglePlay") : Environment.GetEnvironmentVariable("GOOGLE_PLAY_DATA_PATH");

        /// <summary>The completed quests whose reward the signed-in user has claimed, kept between runs with the user, on every device.</summary>
        public List<string> ClaimedQuests
        {
            get { return File.Exists(ClaimedQuestsFile) ? new List<string>(File.ReadAllLines(ClaimedQuestsFile)) : new List<string>(); }
        }

        static string ClaimedQuestsFile
        {
            get { return Path.Combine(DataPath, "ClaimedQuests." + GooglePlayUserId + ".txt"); }
        }

        /// <summary>The achievements unlocked for the user, by their Google Play id.</summary>
        public readonly List<string> UnlockedAchievements = new List<string>();

        /// <summary>The user's best score on each leaderboard, by its Google Play id.</summary>
        public readonly Dictionary<string, int> Scores = new Dictionary<string, int>();

        /// <summary>The local notifications set and not cancelled, by tag: the text and when it shows (ms since 1970, UTC).</summary>
        public readonly Dictionary<string, KeyValuePair<string, long>> Notifications = new Dictionary<string, KeyValuePair<string, long>>();

        string m_callbackObject;
        bool m_progressBarVisible;
        bool m_signedIn;
        bool m_signInFailed;

        AndroidActivity()
            : base("com.unity3d.player.UnityPlayerActivity")
        {
        }

        internal override object Answer(string method, object[] args)
        {
            switch (method)
            {
                case "setUnityCallbackObjectName":
                    m_callbackObject = (string)args[0];
                    // The activity signs in as it starts, at every start of the app: the result reaches the game
                    // once it names the object for its callbacks.
                    goto case "beginUserInitiatedSignIn";
                case "getScreenHeight":
                    return Screen.height;
                case "setProgressBarVisible":
                    m_progressBarVisible = (bool)args[0];
                    return null;
                case "isProgressBarVisible":
                    return m_progressBarVisible;
                case "beginUserInitiatedSignIn":
                    m_signedIn = !string.IsNullOrEmpty(GooglePlayUserId);
                    m_signInFailed = !m_signedIn;
                    SendToGame(m_signedIn ? "OnSignInSucceed" : "OnSignInFailed", m_signedIn ? GooglePlayUserId : "no account");
                    return null;
                case "isSignedIn":
                    return m_signedIn;
                case "signInFailed":
                    return m_signInFailed;
                case "getPlayerData":
                    return m_signedIn ? new[] { GooglePlayUserName ?? string.Empty, GooglePlayUserId, string.Empty } : null;
                case "signOut":
                    m_signedIn = false;
                    return null;
                case "checkVersions":
                    return true;
                case "queryCompletedUnclaimedQuests":
                    foreach (string quest in UnclaimedQuests())
                        SendToGame("onQuestCompleted", quest);
                    return null;
                case "checkQuestsNews":
                    SendToGame("onQuestNews", UnclaimedQuests().Count > 0 ? "1" : "0");
                    return null;
                case "claimQuest":
                    if (UnclaimedQuests().Contains((string)args[0]))
                    {
                        Directory.CreateDirectory(DataPath);
                        File.AppendAllLines(ClaimedQuestsFile, new[] { (string)args[0] });
                        Debug.Log("Google Play: quest " + args[0] + " claimed");
                        SendToGame("onQuestClaimed", (string)args[0]);
                    }
                    return null;
                case "UnlockAchievment":
                    if (m_signedIn && !UnlockedAchievements.Contains((string)args[0]))
                    {
                        UnlockedAchievements.Add((string)args[0]);
                        Debug.Log("Google Play: achievement " + args[0] + " unlocked");
                    }
                    return null;
                case "ReportScore":
                    int best;
                    if (m_signedIn && (!Scores.TryGetValue((string)args[0], out best) || (int)args[1] > best))
                    {
                        Scores[(string)args[0]] = (int)args[1];
                        Debug.Log("Google Play: best score " + args[1] + " on " + args[0]);
                    }
                    return null;
                case "setNotification":
                    Notifications[(string)args[0]] = new KeyValuePair<string, long>((string)args[1], (long)args[2]);
                    Debug.Log("Android: notification " + args[0] + " at " + DateTimeOffset.FromUnixTimeMilliseconds((long)args[2]).UtcDateTime.ToString("u") + ": " + args[1]);
                    return null;
                case "cancelNotification":
                    Notifications.Remove((string)args[0]);
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>The signed-in user's completed quests not claimed yet; none while no one is signed in.</summary>
        List<string> UnclaimedQuests()
        {
            List<string> claimed = ClaimedQuests;
            return m_signedIn ? CompletedQuests.FindAll(q => !claimed.Contains(q)) : new List<string>();
        }

        /// <summary>A message to the object the game named for the activity's callbacks (UnitySendMessage).</summary>
        void SendToGame(string method, string message)
        {
            GameObject target = m_callbackObject == null ? null : GameObject.Find(m_callbackObject);
            if (target != null)
                target.SendMessage(method, message, SendMessageOptions.DontRequireReceiver);
        }
    }
}
