/*
 * Pages through mission events, with one panel per entry of eventList, and plays sounds when
 * showing and hiding. While shown, the window holds one use of the shared image cache: it
 * increments the counter on show and decrements it once hidden, after every page has cleared its
 * texture.
 */
using System.Collections.ObjectModel;

public class EventWindow : PagedScrollWindow<EventWindowPanel>
{
    private ArenaMain _arenaMain;

	public ReadOnlyCollection<SharedTypes.MissionEventData> eventList { get; set; }

    public int serverTime { get; set; }
    public int localTimeSinceStartup { get; set; }
    
	protected override int getPageIndexByObject(EventWindowPanel page)
	{
		// Looks up the centered page's mission in eventList; the result is -1 if that mission is
		// not in the list.
		return eventList.IndexOf(pages[centralIdx].eventMission);
	}

	protected override int pagesCount
	{
		get { return eventList.Count; }
	}

	protected override void setPageContent(EventWindowPanel page, int pageIndex)
	{
		page.setContent(this, eventList[pageIndex]);
	}

    protected override void onAwake()
    {
        base.onAwake();
        bindInputEvent(InputEvent.ButtonBack, () => { this.hide(WindowMode.Animated); });
    }

    protected override void onWindowShow()
    {
        base.onWindowShow();

        ImagesCache.Instance.textureUserCounter += 1;
        
        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.EVENT_WINDOW_SHOW);
    }

	protected override void onWindowHide()
	{
		base.onWindowHide();

        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.EVENT_WINDOW_HIDE);
	}

	protected override void onWindowHidden()
	{
		base.onWindowHidden();
	    
	    foreach (var page in _pages)
	    {
	        page.clearTexture();
	    }
		
        ImagesCache.Instance.textureUserCounter -= 1;
	}
}
