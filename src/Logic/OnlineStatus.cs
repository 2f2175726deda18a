using Veltelix.Common;

namespace Logic {
  /// <summary>
  /// Utility class for other networked classes to use as a quick way to detect the online status of the game
  /// </summary>
  public class OnlineStatus {
    public static bool isOnlineAndAuthorized { get; private set; }

    public static void updateOnlineStatus() {
      // Online only when the web service is reachable and the session is valid.
      var newOnlineStatus = RemoteWebService.IsOnline && GameCore.Session.IsValid;

      // The event fires only on a change, so repeated calls do not repeat it.
      if (isOnlineAndAuthorized != newOnlineStatus) {
        isOnlineAndAuthorized = newOnlineStatus;
        EoUIRoot.fireEvent(isOnlineAndAuthorized ? EoUIRoot.EVT_GAME_IS_ONLINE : EoUIRoot.EVT_GAME_IS_OFFLINE);
      }
    }
  }
}
