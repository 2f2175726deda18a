/*
 * Gives world and local box bounds for a transform whose scale is its size and whose position sits
 * at the chosen pivot of that box.
 */
using UnityEngine;

public class UIBounds : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField]
	private Pivot _pivot = Pivot.Center;
	
	/// <summary>
	/// Offset from the pivot to the top-left corner in units of size: x runs from 0 to -1 and y
	/// from 0 to 1. Adding (0.5, -0.5) gives the centre. For Center the two sum to zero, so the
	/// centre is the position itself; for TopLeft the centre lies half a size right and half a size
	/// down.
	/// </summary>
	public Vector3 pivotOffset
	{
		get
		{
			Vector3 v = Vector3.zero;
			
			if (_pivot == Pivot.Top || _pivot == Pivot.Center || _pivot == Pivot.Bottom)
			{
				v.x = -0.5f;
			}
			else if (_pivot == Pivot.TopRight || _pivot == Pivot.Right || _pivot == Pivot.BottomRight)
			{
				v.x = -1f;
			}
			
			if (_pivot == Pivot.Left || _pivot == Pivot.Center || _pivot == Pivot.Right)
			{
				v.y = 0.5f;
			}
			else if (_pivot == Pivot.BottomLeft || _pivot == Pivot.Bottom || _pivot == Pivot.BottomRight)
			{
    			v.y = 1;
			}
			
			return v;
		}
	}

    public Bounds bounds
    {
        get
        {
            return new Bounds
            {
                center = transform.position + Vector3.Scale(pivotOffset + 0.5f * Vector3.right - 0.5f * Vector3.up, transform.lossyScale),
                size = transform.lossyScale
            };
        }
    }

    public Bounds localBounds
    {
        get
        {
            return new Bounds
            {
                center = transform.localPosition + Vector3.Scale(pivotOffset + 0.5f * Vector3.right - 0.5f * Vector3.up, transform.localScale),
                size = transform.localScale
            };
        }
    }
}
