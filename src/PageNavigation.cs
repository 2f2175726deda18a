/*
 * Builds a row of page-indicator dots from one serialized navigation button. SetNavigationButtons
 * moves the original to the left end, clones it count - 1 times at equal spacing centred on its
 * original position, and widens the container to fit. It appends to its lists and overwrites
 * savedPosition, so ClearButtons should run before laying out again. ClearButtons destroys the
 * clones and puts the original back. SetActiveButton then highlights one dot by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PageNavigation : UIForm
{
	[SerializeField]
	private UIButtonSwitch navigationButton;
	[SerializeField]
	private UIWidget container;
	[SerializeField]
	private float additionalSpace;
	[SerializeField]
	private float betweenSpace;
	/// <summary>
	/// Only the clones, which ClearButtons destroys; the original button is never in this list.
	/// </summary>
	private List<GameObject> m_addedGameobjects = new List<GameObject>();
	/// <summary>
	/// Every dot in left-to-right order, with the original at index 0; SetActiveButton indexes into
	/// it.
	/// </summary>
	private List<GameObject> m_allObjects = new List<GameObject>();
	private Vector3 savedPosition;
	public void show(int count)
	{
		this.SetNavigationButtons(count);
	}
	public void SetNavigationButtons(int count)
	{
		// With fewer than two pages the whole navigation is hidden and nothing is created.
		if (count < 2)
		{
			UIForm.ui_setActiveRec(this, false);
		}
		else
		{
			UIForm.ui_setActiveRec(this, true);
			Bounds bounds = this.navigationButton.getBounds();
			float x = bounds.size.x;
			Vector3 localPosition = this.navigationButton.transform.localPosition;
			this.savedPosition = localPosition;
			this.m_allObjects.Add(this.navigationButton.gameObject);
			if (count % 2 == 0)
			{
				// With step s = width + betweenSpace, the first dot sits (count - 1) * s / 2 left
				// of centre. For count 4 and s 20 it lands at centre - 30, and the dots fall at
				// -30, -10, 10 and 30.
				Vector3 firstPosition = new Vector3(localPosition.x - (x + this.betweenSpace) / 2f - (float)(count - 2) * (x + this.betweenSpace) / 2f, localPosition.y, localPosition.z);
				this.navigationButton.transform.localPosition = firstPosition;
				Vector3 position = this.navigationButton.transform.position;
				Quaternion rotation = this.navigationButton.transform.rotation;
				for (int i = 0; i < count - 1; i++)
				{
					// Clones start at the first dot's world position and rotation, are reparented
					// next to it, and are then placed by local position.
					GameObject dot = UnityEngine.Object.Instantiate(this.navigationButton.gameObject, position, rotation) as GameObject;
					dot.transform.parent = this.navigationButton.transform.parent;
					dot.transform.localScale = this.navigationButton.transform.localScale;
					dot.transform.localPosition = new Vector3(firstPosition.x + (x + this.betweenSpace) * (float)(i + 1), firstPosition.y, firstPosition.z);
					this.m_addedGameobjects.Add(dot);
					this.m_allObjects.Add(dot);
				}
			}
			else
			{
				// For odd counts, integer division gives the same offset. For count 3 and s 20 the
				// first dot is at centre - 20, so the dots are at -20, 0 and 20 and the middle one
				// keeps the original position.
				Vector3 firstPosition = new Vector3(localPosition.x - (x + this.betweenSpace) * (float)(count / 2), localPosition.y, localPosition.z);
				this.navigationButton.transform.localPosition = firstPosition;
				Vector3 position = this.navigationButton.transform.position;
				Quaternion rotation = this.navigationButton.transform.rotation;
				for (int j = 0; j < count - 1; j++)
				{
					GameObject dot = UnityEngine.Object.Instantiate(this.navigationButton.gameObject, position, rotation) as GameObject;
					dot.transform.parent = this.navigationButton.transform.parent;
					dot.transform.localScale = this.navigationButton.transform.localScale;
					dot.transform.localPosition = new Vector3(firstPosition.x + (x + this.betweenSpace) * (float)(j + 1), firstPosition.y, firstPosition.z);
					this.m_addedGameobjects.Add(dot);
					this.m_allObjects.Add(dot);
				}
			}
			// The width covers count steps plus additionalSpace, truncated to int.
			this.container.width = (int)((float)count * (x + this.betweenSpace) + this.additionalSpace);
		}
	}
	public void ClearButtons()
	{
		foreach (GameObject current in this.m_addedGameobjects)
		{
			UnityEngine.Object.Destroy(current);
		}
		this.m_addedGameobjects.Clear();
		this.m_allObjects.Clear();
		this.navigationButton.transform.localPosition = this.savedPosition;
	}
	public void SetActiveButton(int buttonNumber)
	{
		for (int i = 0; i < this.m_allObjects.Count; i++)
		{
			// Shows the UISprite under the chosen dot and hides it under all others; an
			// out-of-range index hides every one.
			if (i == buttonNumber)
			{
				UIForm.ui_setActiveRec(this.m_allObjects[i].GetComponentInChildren<UISprite>(), true);
			}
			else
			{
				UIForm.ui_setActiveRec(this.m_allObjects[i].GetComponentInChildren<UISprite>(), false);
			}
		}
	}
}
