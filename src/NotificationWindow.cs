/*
 * A paged scroll window that displays the entries of pages and counts views of each real page
 * index in UserData.Stats.whatsNewPageCounters. Showing the window increments the image cache's
 * texture user counter. Hiding it clears every page texture and then decrements the counter, so
 * the two steps stay paired.
 */
using Logic;
using SharedTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationWindow : PagedScrollWindow<NotificationPage>
{
    [SerializeField]
    private NavigationWidget _navigation;

    /// <summary>
    /// Holds the real indices already counted during the current showing. It is cleared on hide, so
    /// a page counts at most once per showing.
    /// </summary>
    private List<int> viewedPages = new List<int>();

    public List<NotificationPageHolder> pages { get; set; }

    protected override int getPageIndexByObject(NotificationPage page)
    {
        return page.pageIndex;
    }

    protected override int pagesCount
    {
        get { return pages.Count; }
    }

    protected override void onWindowShow()
    {
        base.onWindowShow();
        ImagesCache.Instance.textureUserCounter++;
    }

    protected override void onWindowHidden()
    {
        base.onWindowHidden();

        viewedPages.Clear();

        foreach (var page in _pages)
        {
            page.clearTexture();
        }

        ImagesCache.Instance.textureUserCounter--;
    }

    protected override void onPageCentered(int pageIndex)
    {
        _navigation.setValue(pageIndex, pagesCount);

        // Counters are keyed by realIndex, not by the position in pages. For example, the first
        // view of realIndex 5 adds an entry of 0 and then increments it to 1.
        int p = pages[pageIndex].realIndex;
        if (!viewedPages.Contains(p))
        {
            if (!UserData.Stats.whatsNewPageCounters.ContainsKey(p))
            {
                UserData.Stats.whatsNewPageCounters.Add(p, 0);
            }

            UserData.Stats.whatsNewPageCounters[p]++;

            viewedPages.Add(p);
        }
    }

    protected override void setPageContent(NotificationPage page, int pageIndex)
    {
        page.page = pages[pageIndex].page;
        page.pageIndex = pageIndex;
        page.pagesCount = pagesCount;
        page.notificationWindow = this;

        page.setContent();
    }
}
