using UnityEngine;
using Veltelix.Common;

/// <summary>
/// Loading screen shown while a scene loads: a hint text picked at random from the configured text
/// keys, and a progress bar that moves towards full until the loaded scene hides the window.
/// </summary>
public class LoadingWindow : UIWindow
{
	[SerializeField] private UILabel _hintLabel;
	[SerializeField] private string[] _hintKeys = new string[0];
	[SerializeField] private UISlicedProgressBar _progressBar;
	/// <summary>
	/// Seconds in which the bar covers about two thirds of what is left while the level loads.
	/// </summary>
	[SerializeField] private float _progressTime = 2f;

	private bool _loading;
	private float _progress;

	public void randomizeHint()
	{
		if (_hintKeys.Length == 0 || _hintLabel == null)
			return;

		_hintLabel.text = TextStorage.GetText(_hintKeys[Random.Range(0, _hintKeys.Length)]);
	}

	public void StartProgress(string levelName)
	{
		Debug.Log("Loading level " + levelName);
		_loading = true;
		_progress = 0f;
		_applyProgress();
	}

	protected override void onWindowUpdate()
	{
		if (!_loading)
			return;

		_progress += (1f - _progress) * Mathf.Clamp01(Time.deltaTime / _progressTime);
		_applyProgress();
	}

	protected override void onWindowHide()
	{
		_loading = false;
	}

	private void _applyProgress()
	{
		if (_progressBar != null)
			_progressBar.setValue(_progress);
	}
}
