/*
 * Each frame scales this object to the width and height of the widget's drawing area, keeping z at
 * 1.
 */
using UnityEngine;

public class UIMaskZ : MonoBehaviour
{
	[SerializeField]
	private UIWidget m_widget;

	private void Update()
	{
		if (m_widget == null) return;
 
		float width = m_widget.drawingDimensions.z - m_widget.drawingDimensions.x;
		float height = m_widget.drawingDimensions.w - m_widget.drawingDimensions.y;

		transform.localScale = new Vector3(width, height, 1f);
	}
}
