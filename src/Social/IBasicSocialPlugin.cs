/*
 * Describes a social network plugin that covers authentication, session checks, player data
 * fetched through callbacks, scores and achievements.
 */
namespace Social
{
    public interface IBasicSocialPlugin
    {
        void Update();
        void Auth();

        bool AuthFailed();

        /// <summary>
        /// The result comes back through one of the two delegates: user data on success, or a
        /// message, type and code on error.
        /// </summary>
        void GetPlayerData( getUserDataDelegate callback, getUserDataErrorDelegate errorCallback );

        void Logout();
        void ReportScore( LeaderboardData ld, long score );
        bool IsSessionValid();

        void UnlockUchievment( AchievementData ad );
    }
}
