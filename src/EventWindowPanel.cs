using System;
using UnityEngine;
using SharedTypes;

/// <summary>
/// One page of the event window: the event's banner and mission name, the time left until the
/// event ends (infinite events show none), and a play button that starts the event's mission.
/// </summary>
public class EventWindowPanel : PagedScrollPage
{
	[SerializeField] private UITexture _texture;
	[SerializeField] private UILabel _nameLabel;
	[SerializeField] private UILabel _timeLabel;
	[SerializeField] private UIButton2 _playButton;

	private EventWindow _window;

	public MissionEventData eventMission { get; private set; }

	public void setContent(EventWindow window, MissionEventData evt)
	{
		_window = window;
		eventMission = evt;

		var texture = ImagesCache.Instance.GetImage(evt.imageLinkId);
		if (texture != null)
		{
			UIForm.ui_setActiveRec(_texture, true);
			ImagesCache.SetUITextureAndSize(_texture, texture);
		}
		else
		{
			UIForm.ui_setActiveRec(_texture, false);
		}

		GameMission mission = GameMission.Get(evt.missionId);
		_nameLabel.text = mission != null ? mission.Name : string.Empty;

		UIForm.ui_setActiveRec(_timeLabel, !evt.isInfinite);
		_updateTimeLeft();
	}

	public void clearTexture()
	{
		_texture.mainTexture = null;
	}

	/// <summary>
	/// Server time now is the window's server time plus the real time passed since it was taken.
	/// </summary>
	private void _updateTimeLeft()
	{
		if (eventMission == null || eventMission.isInfinite)
			return;

		int now = _window.serverTime + (int)(Time.realtimeSinceStartup - _window.localTimeSinceStartup);
		TimeSpan left = TimeSpan.FromSeconds(Math.Max(0, eventMission.endTime - now));
		_timeLabel.text = string.Format("{0}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
	}

	protected override void onUpdate()
	{
		_updateTimeLeft();
	}

	protected override void onAwake()
	{
		base.onAwake();
		_playButton.onAction += () =>
		{
			if (eventMission == null)
				return;

			_window.hide(UIWindow.WindowMode.Animated);
			UserData.StartEventMission(eventMission.missionId, eventMission.eventId);
		};
	}
}
