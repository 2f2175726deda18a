using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Row of page dots under a paged view: one dot per page, the current page's dot highlighted. Dots
/// are copies of a template sprite, made as needed and hidden when there are fewer pages.
/// </summary>
public class NavigationWidget : UIForm
{
	[SerializeField] private UISprite _dotTemplate;
	[SerializeField] private string _activeSprite = string.Empty;
	[SerializeField] private string _inactiveSprite = string.Empty;
	[SerializeField] private float _spacing = 20f;

	private readonly List<UISprite> _dots = new List<UISprite>();

	/// <summary>
	/// An index outside 0..count-1 highlights no dot; the row is centred on the widget.
	/// </summary>
	public void setValue(int index, int count)
	{
		while (_dots.Count < count)
		{
			GameObject dot = Instantiate(_dotTemplate.gameObject) as GameObject;
			dot.transform.parent = _dotTemplate.transform.parent;
			dot.transform.localScale = _dotTemplate.transform.localScale;
			_dots.Add(dot.GetComponent<UISprite>());
		}

		float left = -_spacing * (count - 1) / 2f;
		for (int i = 0; i < _dots.Count; i++)
		{
			bool used = i < count;
			ui_setActiveRec(_dots[i], used);
			if (!used)
				continue;

			_dots[i].transform.localPosition = new Vector3(left + _spacing * i, 0f, 0f);
			_dots[i].spriteName = i == index ? _activeSprite : _inactiveSprite;
		}
	}

	protected override void onAwake()
	{
		ui_setActiveRec(_dotTemplate, false);
	}
}
