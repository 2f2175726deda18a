/*
 * Collects a user profile for analytics: gender and country from optional social network data,
 * plus a string map of device, OS, app version and payment figures. The constructor fills all of
 * it in one pass and reads UserData.Stats directly, so stats must be loaded before an instance is
 * made. The public setters can overwrite single map entries afterwards.
 */
namespace EVDEFEN.Kontagent {

    using System.Collections.Generic;

    public class UserInfo {

        /// <summary>
        /// Keys for the revenue entries in JsonData, written by the revenue setters below.
        /// </summary>
        public const string TOTAL_REVENUE_PARAM_NAME = "total_revenue";
        public const string FIRST_REVENUE_TS_PARAM_NAME = "first_revenue_ts";
        public const string LAST_REVENUE_TS_PARAM_NAME = "last_revenue_ts";
        public const string CLIENT_IP_PARAM_NAME = "ip";

        [Spark.Member(1)]
        public int BirthYear { get; private set; }

        [Spark.Member(2)]
        public char Gender { get; private set; }

        [Spark.Member(3)]
        public string Country { get; private set; }

        [Spark.Member(4)]
        public bool HasSocialNetworkData { get; private set; }

        [Spark.Member(5)]
        public Dictionary<string, string> JsonData { get; private set; }

        public UserInfo()
            : this(null) {}

        /// <summary>
        /// The defaults (gender 'u', empty country, no social data) hold when userData is null. The
        /// device, OS, version and payment entries are written either way.
        /// </summary>
        public UserInfo(Social.SocialNetworkUserData userData) {
            Gender = 'u';
            Country = string.Empty;
            JsonData = new Dictionary<string, string>();

            if (userData != null) {
                HasSocialNetworkData = true;

                SetBirthYear(userData);
                SetGender(userData);
                SetCountry(userData);
            }

            SetDevice();
            SetOS();
            SetAppVersion(VersionNumber.ServerVersionString);
            SetIsPayingUser(UserData.Stats.totalPurchases > 0);
            SetTotalRevenue(UserData.Stats.totalSpending);
            SetFirstRevenueTs(UserData.Stats.firstPurchaseTs);
            SetLastRevenueTs(UserData.Stats.lastPurchaseTs);
        }

        private void SetBirthYear(Social.SocialNetworkUserData userData) {
        }

        private void SetGender(Social.SocialNetworkUserData userData) {
            if (string.IsNullOrEmpty(userData.gender)) {
                Gender = 'u';
            }
            else {
                // Only the first letter counts, case-insensitively: "Female" gives 'f', "male"
                // gives 'm', anything else 'u'.
                if (userData.gender.StartsWith("m", System.StringComparison.OrdinalIgnoreCase)) {
                    Gender = 'm';
                }
                else if (userData.gender.StartsWith("f", System.StringComparison.OrdinalIgnoreCase)) {
                    Gender = 'f';
                }
                else {
                    Gender = 'u';
                }
            }
        }

        private void SetCountry(Social.SocialNetworkUserData userData) {
            if (string.IsNullOrEmpty(userData.locale)) {
                return;
            }

            // These two locales leave Country empty.
            if (userData.locale == "ar_AR" || userData.locale == "es_LA") {
                return;
            }

            // Keeps the last two characters, e.g. "en_US" gives "US".
            Country = userData.locale.Remove(0, userData.locale.Length - 2);
        }

        public void SetDevice() {
            var device = UnityEngine.SystemInfo.deviceModel;

            // An empty device model leaves the key out rather than storing an empty string; SetOS
            // follows the same rule.
            if (!string.IsNullOrEmpty(device)) {
                JsonData["d"] = device;
            }
        }

        public void SetOS() {
            var os = UnityEngine.SystemInfo.operatingSystem;

            if (!string.IsNullOrEmpty(os)) {
                JsonData["os"] = os;
            }
        }

        public void SetAppVersion(string appVersion) {
            JsonData["app_version"] = appVersion;
        }

        public void SetInstallTs(string installTs) {
            JsonData["install_ts"] = installTs;
        }

        public void SetIsPayingUser(bool payingUser) {
            // Written as lowercase "true" or "false" literals, not bool.ToString output.
            JsonData["is_paying_user"] = payingUser ? "true" : "false";
        }

        public void SetTotalRevenue(int value) {
            JsonData[TOTAL_REVENUE_PARAM_NAME] = value.ToString();
        }

        public void SetFirstRevenueTs(int ts) {
            JsonData[FIRST_REVENUE_TS_PARAM_NAME] = ts.ToString();
        }

        public void SetLastRevenueTs(int ts) {
            JsonData[LAST_REVENUE_TS_PARAM_NAME] = ts.ToString();
        }
    }
}
