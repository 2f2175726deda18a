/*
 * Scrolls horizontally through pagesCount logical pages using three recycled page views kept in a
 * ring, one screen width apart. onAwake builds the three views from the child page template.
 * onWindowShow places them left, center and right and fills logical pages 0 and 1 where they
 * exist. Each update finds the active view nearest the panel center. If that view changed,
 * _setAsCentral rotates the ring and refills the view on the far side with the next or previous
 * logical page. When a drag ends, _recenter springs the panel so the nearest view lands in the
 * center.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JsonFx.Json;
using Common;

public abstract class PagedScrollWindow<PageType> : PagedScrollWindow
	where PageType : PagedScrollPage
{
	public UIScrollView _dragPanel;
	
	protected ReadOnlyCollection<PageType> pages { get { return _pages.AsReadOnly(); } }
	/// <summary>
	/// The view that the last _recenter snapped to; it and its ring neighbours are the candidates
	/// next time.
	/// </summary>
	protected int lastAutoCenterIdx { get; private set;}
	/// <summary>
	/// centralIdx, leftIdx and rightIdx are view indexes 0 to 2 into _pages, not logical page
	/// numbers; getPageIndexByObject maps a view to its page.
	/// </summary>
	protected int centralIdx { get; private set;}
	protected int leftIdx { get { return _getPrevIdx(centralIdx); } }
	public int rightIdx { get { return _getNextIdx(centralIdx); } }
	
	protected abstract int pagesCount { get; }
	
	public List<PageType> _pages = new List<PageType>();
	
	protected abstract int getPageIndexByObject(PageType page);
	protected abstract void setPageContent(PageType page, int pageIndex);


	//Shortcut functions to prevent negative mod
	private int _getPrevIdx(int idx)
	{
		// With three views, index 0 steps back to 2, and 2 steps forward to 0.
		return (idx + 3 - 1) % 3;
	}
	private int _getNextIdx(int idx)
	{
		return (idx + 1) % 3;
	}

	public void _recenter()
	{
		// Panel center in world space: the panel's local position plus the clip-region offset,
		// transformed through the parent.
		Vector4 clipRegion = _dragPanel.panel.finalClipRegion;
		Transform panelTrans = _dragPanel.panel.cachedTransform;
		Vector3 panelCenter = panelTrans.localPosition;
		panelCenter.x += clipRegion.x;
		panelCenter.y += clipRegion.y;
		panelCenter = panelTrans.parent.TransformPoint(panelCenter);

		//offset for momentum
		Vector3 momentumCenter = panelCenter - _dragPanel.currentMomentum * _dragPanel.momentumAmount;

		//stop momentum
		_dragPanel.currentMomentum = Vector3.zero;
		
		//found closest
		List<int> relevantIdxs = new List<int>();
		// The last snapped view and its two neighbours, which with three views is every view;
		// inactive ones are skipped and distances use the momentum-shifted center.
		relevantIdxs.Add(lastAutoCenterIdx);
		relevantIdxs.Add(_getNextIdx(lastAutoCenterIdx));
		relevantIdxs.Add(_getPrevIdx(lastAutoCenterIdx));
		
		float minDist = float.MaxValue;
		for(int i = 0, len = relevantIdxs.Count; i < len; i++)
		{
			PageType page = _pages[relevantIdxs[i]];
			Transform trans = page.transform;
			if(trans.gameObject.activeInHierarchy == false)
				continue;
			float curDist = Vector3.SqrMagnitude(trans.position - momentumCenter);
			if(curDist < minDist)
			{
				minDist = curDist;
				lastAutoCenterIdx = relevantIdxs[i];
			}
		}

		Vector3 sourcePos = panelTrans.InverseTransformPoint(_pages[lastAutoCenterIdx].transform.position);
		Vector3 targetPos = panelTrans.InverseTransformPoint(panelCenter);
		Vector3 drag = sourcePos - targetPos;
		// Only the horizontal offset is corrected; SpringPanel then moves the panel by that amount
		// with strength 8.
		drag.y = 0;
		drag.z = 0;
		
		SpringPanel.Begin(_dragPanel.gameObject, panelTrans.localPosition - drag, 8f);
	}

	protected virtual void onPageCentered(int pageIndex) {}
	
	public void _setAsCentral(int idx)
	{
		// Moving left makes the old right view the new left one. With central 0 and idx 2, the
		// center becomes 2 and view 1 turns into the left view. View 1 is then refilled with the
		// previous logical page and placed one screen width left of view 2, or hidden when the new
		// center shows page 0.
		if(idx == leftIdx)
		{
			centralIdx = leftIdx;
			int curObjIdx = getPageIndexByObject(_pages[centralIdx]);
			
			if(curObjIdx == 0)
				_pages[leftIdx].gameObject.SetActive(false);
			else
			{
				setPageContent(_pages[leftIdx], curObjIdx - 1);
				_pages[leftIdx].gameObject.SetActive(true);
			}
			_pages[leftIdx].transform.localPosition = _pages[centralIdx].transform.localPosition - RealScreenSize.realWidth * Vector3.right;
			
			onPageCentered(curObjIdx);
		}
		else if(idx == rightIdx)
		{
			// Mirror of the left case; the view beyond the new center is hidden when the center
			// shows page pagesCount - 1. An idx that is neither neighbour is ignored.
			centralIdx = rightIdx;
			int curObjIdx = getPageIndexByObject(_pages[centralIdx]);
			
			if(curObjIdx == pagesCount - 1)
			{
				_pages[rightIdx].gameObject.SetActive(false);
			}
			else
			{
				setPageContent(_pages[rightIdx], curObjIdx + 1);
				_pages[rightIdx].gameObject.SetActive(true);
			}
			_pages[rightIdx].transform.localPosition = _pages[centralIdx].transform.localPosition + RealScreenSize.realWidth * Vector3.right;
			
			onPageCentered(curObjIdx);
		}
	}

	protected override void onWindowHidden()
	{
		//Stop spring
		var springPanel = _dragPanel.GetComponent<SpringPanel>();
		// Removing the SpringPanel stops any snap in progress before the panel is reset to its
		// origin for the next show.
		if(springPanel != null)
			GameObject.Destroy (springPanel);
		
		_dragPanel.transform.localPosition = Vector3.zero;
		_dragPanel.panel.clipOffset = new Vector2(0, 0);
	}

	protected override void onWindowShow()
	{
		// View 0 becomes central, view 1 the right view and view 2 the left view.
		centralIdx = lastAutoCenterIdx = 0;
		
		_pages[centralIdx].transform.localPosition = Vector3.zero;
		_pages[leftIdx].transform.localPosition = _pages[centralIdx].transform.localPosition - RealScreenSize.realWidth * Vector3.right;
		_pages[rightIdx].transform.localPosition = _pages[centralIdx].transform.localPosition + RealScreenSize.realWidth * Vector3.right;

		// With a single page, view 1 is hidden; the left view is always hidden because no page
		// precedes page 0.
		for(int i = 0; i < 2; ++i)
		{
			if(i < pagesCount)
			{
				setPageContent(_pages[i], i);
				_pages[i].gameObject.SetActive(true);
			}
			else
			{
				_pages[i].gameObject.SetActive(false);
			}
		}
		_pages[leftIdx].gameObject.SetActive(false);
		
		onPageCentered(0);
	}

	protected override void onWindowUpdate()
	{
		int centerIdx = -1;
		float minDist = float.MaxValue;
		
		Vector4 clipRegion = _dragPanel.panel.finalClipRegion;
		Transform panelTrans = _dragPanel.panel.cachedTransform;
		Vector3 panelCenter = panelTrans.localPosition;
		panelCenter.x += clipRegion.x;
		panelCenter.y += clipRegion.y;
		panelCenter = panelTrans.parent.TransformPoint(panelCenter);

		// Unlike _recenter, no momentum offset is used here; this only tracks which view is
		// currently nearest.
		for(int i = 0; i < _pages.Count; i++)
		{
			PageType page = _pages[i];
			if(page.gameObject.activeInHierarchy == false)
				continue;
			float curDist = Vector3.SqrMagnitude(_pages[i].transform.position - panelCenter);
			if(curDist < minDist)
			{
				minDist = curDist;
				centerIdx = i;
			}
		}
		// centerIdx stays -1 only if every view is inactive; nothing is rotated and no sound plays
		// then.
		if(centerIdx != -1 && centerIdx != centralIdx)
		{
			_setAsCentral(centerIdx);
			Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.EVENT_WINDOW_SLIDE);
		}
	}

	protected override void onAwake()
	{
		_dragPanel = GetComponentInChildren<UIScrollView>();
		// Snapping after a drag happens only while this component is enabled.
		_dragPanel.onDragFinished = () => { if(enabled) _recenter(); };
		centralIdx = 0;
		_pages.Clear();
		if(_pages.Count == 0)
		{
			// The child page becomes view 0, and two clones under the same parent complete the
			// ring. The clones start inactive at the origin and are positioned in onWindowShow.
			_pages.Add(transform.GetComponentInChildren<PageType>());
			_pages[0].parentWindow = this; 
			
			//starting from 1, since 0 isthe original page
			for(int i = 1; i < 3; ++i)
			{
				var tmp = Instantiate(_pages[0]) as PageType;
				tmp.transform.parent = _pages[0].transform.parent;
				tmp.transform.localScale = Vector3.one;
				tmp.transform.localPosition = Vector3.zero;
				GoHelper.ui_setActiveRec(tmp, false);
				_pages.Add(tmp);
				_pages[_pages.Count - 1].parentWindow = this; 
			}
		}
	}
}
