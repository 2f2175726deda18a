/*
 * Keeps a top and a bottom border transform at the upper and lower edges of the combined bounds of
 * several bitmap texts. Each text's last string is cached, and bounds are recomputed only when one
 * differs, on awake and, if enabled, every update, also in edit mode.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class WowText : UIForm
{
	[SerializeField]
	private Transform               m_topBorder;
	[SerializeField]
	private Transform               m_bottomBorder;
	
	[SerializeField]
	private bool                    m_updateOnChange;
	[SerializeField]
	private List<BitmapMeshText>    m_bitmapMeshTexts = new List<BitmapMeshText>();

	/// <summary>
	/// Cached strings, kept index-aligned with m_bitmapMeshTexts; null marks a missing text.
	/// </summary>
	private List<string>            m_texts = new List<string>();

	protected override void onAwake()
	{
		foreach (var text in m_bitmapMeshTexts)
		{
			m_texts.Add(string.Empty);
		}

		UpdatePositionIfChanged();
	}

	protected override void onUpdate()
	{
		if (m_updateOnChange)
		{
			UpdatePositionIfChanged();
		}
	}
	public void UpdatePositionIfChanged()
	{
		bool update = false;
		while (m_texts.Count < m_bitmapMeshTexts.Count)
		{
			m_texts.Add(string.Empty);
		}
		while (m_texts.Count > m_bitmapMeshTexts.Count)
		{
			// Trims from the front, so cached strings shift and the next comparison usually finds
			// a change.
			m_texts.RemoveAt(0);
		}
		for (int index = 0; index < m_bitmapMeshTexts.Count; index++)
		{
			if (m_bitmapMeshTexts[index] == null)
			{
				// A null entry counts as changed until its cached string is null too.
				if (m_texts[index] != null)
				{
					update = true;
					break;
				}
			}
			else if (m_bitmapMeshTexts[index].Text != m_texts[index])
			{
				update = true;
				break;
			}
		}

		if (update)
		{
			Bounds combinedBounds = new Bounds();
			for (int index = 0; index < m_bitmapMeshTexts.Count; index++)
			{
				if (m_bitmapMeshTexts[index] == null)
				{
					m_texts[index] = null;
				}
				else
				{
					m_texts[index] = m_bitmapMeshTexts[index].Text;

					if (index == 0)
					{
						// If entry 0 is null, the default zero-size bounds at the origin stays in
						// and later texts are merged into it.
						combinedBounds = m_bitmapMeshTexts[index].bounds;
					}
					else
					{
						combinedBounds.Encapsulate(m_bitmapMeshTexts[index].bounds);
					}
				}
			}

			SetTopPosition(combinedBounds.center + Vector3.up * combinedBounds.extents.y);
			SetBottomPosition(combinedBounds.center + Vector3.down * combinedBounds.extents.y);
		}
	}

	private void SetTopPosition(Vector3 position)
	{
		if (m_topBorder != null)
		{
			m_topBorder.localPosition = position;
		}
	}
	private void SetBottomPosition(Vector3 position)
	{
		if (m_bottomBorder != null)
		{
			m_bottomBorder.localPosition = position;
		}
	}
	public virtual void onPlay() { }
}
