using UnityEngine;
using Veltelix.Common;

/// <summary>
/// Loading screen shown while a scene loads: a hint text picked at random from the configured text
/// keys, and a progress bar that moves towards full while the named level loads and fills once it
/// is the loaded level.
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

	private string _levelName;
	private float _progress;

	public void randomizeHint()
	{
		if (_hintKeys.Length == 0 || _hintLabel == null)
			return;

		_hintLabel.text = TextStorage.GetText(_hintKeys[Random.Range(0, _hintKeys.Length)]);
	}

	public void StartProgress(string levelName)
	{
		_levelName = levelName;
		_progress = 0f;
		_applyProgress();
	}

	protected override void onWindowUpdate()
	{
		if (string.IsNullOrEmpty(_levelName))
			return;

		if (Application.loadedLevelName == _levelName)
		{
			_progress = 1f;
			_levelName = null;
		}
		else
		{
			_progress += (1f - _progress) * Mathf.Clamp01(Time.deltaTime / _progressTime);
		}
		_applyProgress();
	}

	private void _applyProgress()
	{
		if (_progressBar != null)
			_progressBar.setValue(_progress);
	}
}
