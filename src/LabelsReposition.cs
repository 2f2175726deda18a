/*
 * Sizes a background sprite to fit one or two labels and places the labels whenever either text
 * changes. Update compares the cached texts each frame and only then calls
 * RepositionWidgetsAndRescale. That method widens the background to the label widths plus spaceX,
 * never below minWidth.
 */
using System;
using UnityEngine;

public class LabelsReposition : MonoBehaviour
{
    [SerializeField]
	private int minWidth;
	
	[SerializeField]
	private int spaceX;
	
	[SerializeField]
	private UILabel labelOld;
	
	[SerializeField]
	private UILabel labelNew;
	
	[SerializeField]
	private UISprite background;
	
	private String oldText = String.Empty;
	
	private String newText = String.Empty;
	
	public void RepositionWidgetsAndRescale()
	{
		if (labelNew.text == String.Empty)
		{
			int backgroundWidth = labelOld.width + spaceX;
			// For example, a width of 80 plus a spaceX of 20 gives 100, and with a minWidth of 120
			// the background becomes 120.
			background.width = backgroundWidth <= minWidth ? minWidth : backgroundWidth;
			
			Vector3 labelOldPosition = new Vector3(labelOld.width/2f, 0, 0);
			
			labelOld.transform.localPosition = labelOldPosition;
		}
		else
		{
			int backgroundWidth = labelOld.width + labelNew.width + spaceX;
			background.width = backgroundWidth <= minWidth ? minWidth : backgroundWidth;
	        
			float labeOldPositionX = labelOld.transform.position.x;
			
			// The shift is +delta/2 when the new text is no longer than the old one, and -delta/2
			// otherwise. For example, widths of 60 and 100 give a delta of 40, so both labels sit
			// at x = ±20.
			float swich = labelNew.text.Length <= labelOld.text.Length ? 1 : -1;
			
			int delta = Mathf.Abs(labelNew.width - labelOld.width);
			
			Vector3 widgetPosition = new Vector3(swich * delta/2, 0, 0);
			
            labelOld.transform.localPosition = widgetPosition;
            labelNew.transform.localPosition = widgetPosition;
		}
		
		// This object's world x is passed through TransformDirection, which applies only the
		// background's rotation. The background keeps its local y and z.
		Vector3 x 				= background.transform.TransformDirection(gameObject.transform.position.x, 0, 0);
	
        Vector3 backgroundPosition = new Vector3(x.x, background.transform.localPosition.y, background.transform.localPosition.z);

        background.transform.localPosition = backgroundPosition;
	}
	
	public void Update()
	{
		if (oldText != labelOld.text || newText != labelNew.text)
		{
			RepositionWidgetsAndRescale();
			// The texts are cached after repositioning, so the next change is noticed.
			oldText = labelOld.text;
			newText = labelNew.text;
		}
	}
}
