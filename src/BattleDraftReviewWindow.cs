/*
 * Collects a like or dislike and a comment after a Draft or CustomBoss battle, and receives its
 * context from the debriefing's review hand-off. _submit reports the result with the comment, then
 * either starts the next battle for Draft or queues the exit to the metagame for CustomBoss.
 */
using Veltelix.Battle;
using UnityEngine;

public class BattleDraftReviewWindow : UIWindow
{
	[SerializeField]
	private UIInput _commentInput;
	[SerializeField]
	private UIButton _likeButton;
	[SerializeField]
	private UIButton _dislikeButton;
	private ArenaMain _arena;
	private BattleType _battleType;
	private BattleResult _battleResult;

	public void show(ArenaMain arena, BattleResult result, BattleType type)
	{
		this._arena = arena;
		this._battleResult = result;
		this._battleType = type;
		show(WindowMode.Animated);
	}

	private void _submit(bool isLiked)
	{
		switch (_battleType)
		{
			case BattleType.Draft:
			{
				Kontagent.DraftBattle.SendBattleResult(
					_battleResult,
					isLiked,
					_commentInput.label.text.Replace(_commentInput.defaultText, string.Empty)
				);
				hide(WindowMode.NotAnimated);
				_arena.NextBattle();
				break;
			}
			case BattleType.CustomBoss:
			{
				Kontagent.CustomBossBattle.SendBattleResult(
					_battleResult,
					isLiked,
					_commentInput.label.text.Replace(_commentInput.defaultText, string.Empty)
				);
				Logic.TransitionTask.addTransitionTask(() => _arena.ExitToMetagame());
				break;
			}
		}
	}

	protected override void onWindowShow()
	{
		// Reset on every show so that a comment from an earlier battle is not sent again.
		_commentInput.value = _commentInput.defaultText;
	}

	protected override void onAwake()
	{
		getEventListener(_likeButton).onClick += (go) => _submit(true);
		getEventListener(_dislikeButton).onClick += (go) => _submit(false);
	}
}
