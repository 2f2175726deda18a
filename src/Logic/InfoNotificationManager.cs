using System.Linq;
using Logic;
using SharedTypes;

/// <summary>
/// Shows the server's news (the notification pages of the remote data) once a run, when news has
/// come and the images cache has the pages' images: the pages seen least often come first, each
/// keeping its place in the news as the key its views are counted under.
/// </summary>
public static class InfoNotificationManager
{
    public static void onRemoteDataReceived(RemoteData remoteData)
    {
        if (GameCore.WhatsNewWasShowed || !DataSync.IsInit)
            return;
        if (remoteData == null || remoteData.notificationData == null || remoteData.notificationData.pages.Count == 0)
            return;

        var counters = UserData.Stats.whatsNewPageCounters;
        var window = EoUIRoot.get<NotificationWindow>();
        window.pages = remoteData.notificationData.pages
            .Select((page, index) => new NotificationPageHolder { realIndex = index, page = page })
            .OrderBy(holder => counters.ContainsKey(holder.realIndex) ? counters[holder.realIndex] : 0)
            .ToList();

        GameCore.WhatsNewWasShowed = true;
        // The pages take their images from the cache, which brings them in from the same remote data: the window
        // waits until the cache has them (an image it can't have leaves its page without one).
        ImagesCache.Instance.LoadImagesToCache(window.pages.Select(holder => holder.page.imageLink).ToList(),
            loaded => GameCore.Session.TaskManager.addTask(new ShowWindowTask(window)));
    }
}
