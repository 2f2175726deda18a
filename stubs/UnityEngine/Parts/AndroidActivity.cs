// Stand-in for the game's Android activity (the Java side of the game, with the Google Play Games sign-in in it),
// which is not here. It keeps what the game tells it and answers from that: the screen's height, the progress
// spinner, and the Google Play Games sign-in of the one stand-in user that GOOGLE_PLAY_USER_ID and
// GOOGLE_PLAY_USER_NAME name, refused while no id is set. A sign-in's result reaches the game as the Java side
// sends it, a message to the object the game named for its callbacks. Other calls are kept and answer nothing.
using System;

namespace UnityEngine
{
    /// <summary>The game's activity: UnityPlayer.currentActivity.</summary>
    public sealed class AndroidActivity : AndroidJavaObject
    {
        public static readonly AndroidActivity Current = new AndroidActivity();

        /// <summary>The Google Play Games user that a sign-in signs in; none while the id is empty.</summary>
        public static string GooglePlayUserId = Environment.GetEnvironmentVariable("GOOGLE_PLAY_USER_ID");
        public static string GooglePlayUserName = Environment.GetEnvironmentVariable("GOOGLE_PLAY_USER_NAME");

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
                    return null;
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
                default:
                    return null;
            }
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
