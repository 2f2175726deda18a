/*
 * Fills a UILabel on the same object, or failing that a BitmapMeshText, with text resolved and
 * formatted by TextStorage.ParseAndFormat. It supports one serialized key plus an indexed list,
 * locKeys. On Awake it localizes from key first and otherwise from locKeys[0], unless an indexed
 * localize call has already run.
 */
using System;
using System.Collections.Generic;
using Veltelix.Common;
using UnityEngine;

[AddComponentMenu("NGUI/Custom/Localized Label")]
public class LocalizedLabel : MonoBehaviour
{
	public static readonly int LOC_IDX_DEFAULT = 0; /// strings index

	[SerializeField]
	[HideInInspector]
	string key = string.Empty; /// Label's localize key
	public List<string> locKeys = new List<string>(); /// Index is string index

	UILabel _label;
	BitmapMeshText _bitmapMeshText;
	bool _autoLocalize = true;
	[SerializeField]
	bool _enableFormating = false;

	/// <summary>
	/// Caches the component lookup. While no such component is attached it returns false and looks
	/// again on the next call; _hasBitmapMeshText works the same way.
	/// </summary>
	bool _hasLabel()
	{
		if (_label == null)
		{
			_label = GetComponent<UILabel>();
			if (_label == null)
			{
				return false;
			}
		}
		return true;
	}

	bool _hasBitmapMeshText()
	{
		if (_bitmapMeshText == null)
		{
			_bitmapMeshText = GetComponent<BitmapMeshText>();
			if (_bitmapMeshText == null)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Does nothing when the key is empty. The label takes precedence over the bitmap text, and the
	/// bitmap text is formatted against the UI camera only when _enableFormating is set.
	/// </summary>
	public void localize(params object[] p)
	{
		if (!string.IsNullOrEmpty(key))
		{
			if (_hasLabel())
			{
				_label.text = TextStorage.ParseAndFormat(key, p);
			}
			else if (_hasBitmapMeshText())
			{
				_bitmapMeshText.Text = TextStorage.ParseAndFormat(key, p);
				if (_enableFormating)
				{
					_bitmapMeshText.Format(EoUIRoot.uiCamera);
				}
			}
		}
	}

	public void localize(int index, params object[] p)
	{
		// Indexes past the end of the list and empty keys are ignored. A successful indexed call
		// clears _autoLocalize, so an Awake that runs later will not overwrite the text with the
		// default key.
		if (index < locKeys.Count && !string.IsNullOrEmpty(locKeys[index]))
		{
			if (_hasLabel())
			{
				_label.text = TextStorage.ParseAndFormat(locKeys[index], p);
			}
			else if (_hasBitmapMeshText())
			{
				_bitmapMeshText.Text = TextStorage.ParseAndFormat(locKeys[index], p);
				if (_enableFormating)
				{
					_bitmapMeshText.Format(EoUIRoot.uiCamera);
				}
			}
			_autoLocalize = false;
		}
	}

	void Awake()
	{
		_hasLabel();

		_hasBitmapMeshText();

		// Keys are trimmed in place once here, so surrounding whitespace is dropped before any
		// lookup.
		for (int i = 0; i < locKeys.Count; i++)
		{
			locKeys[i] = locKeys[i].Trim();
		}

		if (_autoLocalize)
		{
			if (!string.IsNullOrEmpty(key))
			{
				localize();
			}
			else if (locKeys.Count > 0 && !string.IsNullOrEmpty(locKeys[0]))
			{
				localize(0);
			}
		}
	}

	void Update ()
	{

	}
}
