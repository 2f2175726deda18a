using UnityEngine;

/// <summary>
/// The bosses of the current episode, one widget each along the episode's main missions: a boss
/// whose mission is completed shows its icon and level, the others show as unknown. Widgets left
/// over are hidden. Its close button (or Back) closes it.
/// </summary>
public class BossListWindow : UIWindow
{
	[SerializeField]
	private BossWidget[] _bossWidgets = new BossWidget[0];

	[SerializeField]
	private UIButton2 _closeButton;

	protected override void onWindowShow()
	{
		int used = 0;
		GameEpisode episode = UserData.CurrentEpisode;
		GameMission mission = episode != null ? episode.firstMission : null;
		while (mission != null && used < _bossWidgets.Length)
		{
			if (BossData.Exist(mission.bossId))
			{
				BossWidget widget = _bossWidgets[used++];
				ui_setActiveRec(widget, true);
				bool known = UserData.Stats.CompletedMissions.Contains(mission.Id);
				widget.setContent(BossData.Get(mission.bossId),
					known ? BossWidget.Property.Icon | BossWidget.Property.Level : BossWidget.Property.Unknown);
			}
			mission = mission.nextMissionsInEpisode.Count > 0 ? mission.nextMissionsInEpisode[0] : null;
		}

		for (int i = used; i < _bossWidgets.Length; i++)
			ui_setActiveRec(_bossWidgets[i], false);
	}

	protected override void onAwake()
	{
		_closeButton.onAction = () => { hide(WindowMode.Animated); };
		bindInputEvent(InputEvent.ButtonBack, _closeButton);
	}
}
