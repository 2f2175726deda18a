using System.Collections;
using UnityEngine;

/// <summary>
/// Race bonus effect of the battle buff widget: shows the bonus percent, plays the form's "play"
/// event, then flies to the race's small icon on the top panel and hides.
/// </summary>
public class BuffUIEffect : UIForm
{
	private static readonly UIForm.Event FORM_EVENT_PLAY = UIForm.Event.get("play");

	[SerializeField] private UILabel _percentLabel;
	[SerializeField] private float _flyTime = 0.5f;

	/// <summary>
	/// Where the effect ends; set by the widget on every show.
	/// </summary>
	public GameObject buffSmallIconObject;

	private Vector3 _startPosition;
	private bool _startSaved;

	protected override void onInitEvents()
	{
		registerEvent(FORM_EVENT_PLAY);
	}

	/// <summary>
	/// Stops a running effect, puts the effect back where it started and hides it.
	/// </summary>
	public void initAndHide()
	{
		StopAllCoroutines();
		clearAnimationQueue();
		if (_startSaved)
			transform.position = _startPosition;
		ui_setActiveRec(this, false);
	}

	public void playEffect(int percents)
	{
		if (!_startSaved)
		{
			_startPosition = transform.position;
			_startSaved = true;
		}

		ui_setActiveRec(this, true);
		if (_percentLabel != null)
			_percentLabel.text = "+" + percents + "%";

		StartCoroutine(_playRoutine());
	}

	private IEnumerator _playRoutine()
	{
		yield return new WaitForSeconds(playAnimation(FORM_EVENT_PLAY));

		if (buffSmallIconObject != null)
		{
			Vector3 from = transform.position;
			for (float t = 0f; t < _flyTime; t += Time.deltaTime)
			{
				transform.position = Vector3.Lerp(from, buffSmallIconObject.transform.position, t / _flyTime);
				yield return null;
			}
		}

		initAndHide();
	}
}
