/*
 * Lays out a GameObject's children in fixed-size cells and keeps a separate ordered list of child
 * GameObjects that callers can query by column and row. Reposition walks the children, sorted by
 * name or customSort when sorted is set and skipping inactive ones when hideInactive is set. It
 * places each child right and down from the origin, offset by cornerPadding and wrapping after
 * maxPerLine, then may constrain the grid to its panel and fires onReposition. Reposition empties
 * orderedPositions, so SaveOrder, ClearOrder or the add methods must refill it before the position
 * queries are used. Setting repositionNow enables the component so that the next Update
 * repositions once and disables it again.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Simple grid that automatically repositions child objects.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Grid")]
public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	/// <summary>
	/// Horizontal fills along x and wraps rows downward; Vertical swaps the axes, so the running
	/// index goes down y and each new line moves along x.
	/// </summary>
	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>
	/// Reposition treats 0 as no wrapping, but the order queries divide and take a remainder by
	/// this value, so they need it to be positive.
	/// </summary>
	public int maxPerLine = 0;
	public bool hideInactive = true;
	public bool animateSmoothly = false;
	public bool sorted = false;
	public bool keepWithinPanel = false;
	public Vector2 cornerPadding = Vector2.zero;
	/// <summary>
	/// When set, this replaces SortByName in the sorted branch of Reposition, in SaveOrder and in
	/// GetPotentialPositionForChild.
	/// </summary>
	public System.Comparison<Transform> customSort;
	public System.Predicate<Transform> customGetActive;

	public delegate void OnReposition ();

	/// <summary>
	/// Row-major order list: the element at index i sits at column i % maxPerLine and row i /
	/// maxPerLine.
	/// </summary>
	private List<GameObject> orderedPositions = new List<GameObject>();

	public OnReposition onReposition;
	
	/// <summary>
	/// Whether the grid will be repositioned on the next update.
	/// </summary>

	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	/// <summary>
	/// Example: 5 visible children, maxPerLine 3, 200-unit cells and zero padding give 2 rows,
	/// width 600 and height 400, centred at (300, -200) because the grid grows right and down; the
	/// width always spans maxPerLine cells, whatever the actual count.
	/// </summary>
	public Bounds bounds
	{
		get
		{
			Transform t = transform;
			int count = 0;

			for (int i = 0; i < t.childCount; ++i)
			{
				Transform child = t.GetChild(i);
				if (child && (!hideInactive || GetActive(child))) ++count;
			}

			int rows = Mathf.CeilToInt((float)count / maxPerLine);
			float width = cellWidth * maxPerLine + cornerPadding.x;
			float height = cellHeight * rows + cornerPadding.y;

			return new Bounds(Vector3.right * width * 0.5f + Vector3.down * height * 0.5f,
				Vector3.right * width + Vector3.up * height);
		}
	}

	/// <summary>
	/// Counts entries in the order list, not live children.
	/// </summary>
	public int GetActiveCount()
	{
		return orderedPositions.Count;
	}

	/// <summary>
	/// Example: with maxPerLine 4, (1, 2) reads index 9.
	/// </summary>
	public GameObject GetObjectAtPos(int x, int y)
	{
		int pos = y * maxPerLine + x;
		return orderedPositions[pos];
	}

	/// <summary>
	/// Returns null both for the first element and for an object not in the list, since IndexOf's
	/// -1 becomes -2.
	/// </summary>
	public GameObject GetPreviousElement(GameObject gObj)
	{
		int prev = orderedPositions.IndexOf(gObj) - 1;
		if (prev < 0) { return null; }
		return orderedPositions[prev];
	}

	public int GetElemOrder(GameObject gObj)
	{
		return orderedPositions.IndexOf(gObj);
	}

	/// <summary>
	/// Example: order 7 with maxPerLine 3 gives (1, 2); an object not in the list gives (-1, -1).
	/// </summary>
	public Position GetElemPosition(GameObject gObj)
	{
		int order = orderedPositions.IndexOf(gObj);
		if (order < 0) { return new Position(-1, -1); }

		int x = order % maxPerLine;
		int y = (int)(order / maxPerLine);

		return new Position(x, y);
	}

	/// <summary>
	/// The rebuild takes children in hierarchy order, with no sorting or active filter.
	/// </summary>
	public void ClearOrder(bool withRebuild = true)
	{
		orderedPositions.Clear();
		if (withRebuild)
		{
			foreach (Transform child in transform)
			{
				Debug.LogError(child.GetComponent<FusionCreatureSlot>().unitInstance.UnitData.Name);
				orderedPositions.Add(child.gameObject);
			} 
		}
	}

	/// <summary>
	/// An object not in the list has order -1, and (-1 + 1) % maxPerLine is 0, so it reports as
	/// last in a row.
	/// </summary>
	public bool IsLastInRow(GameObject gObj)
	{
		int order = orderedPositions.IndexOf(gObj);
		return (order + 1) % maxPerLine == 0;
	}

	public bool IsFirstInRow(GameObject gObj)
	{
		int order = orderedPositions.IndexOf(gObj);
		return order % maxPerLine == 0;
	}

	public bool IsFirstInTable(GameObject gObj)
	{
		int order = orderedPositions.IndexOf(gObj);
		return order == 0;
	}

	/// <summary>
	/// Unlike GetElemPosition this has no absent check: order -1 with maxPerLine above 1 gives (-1,
	/// 0), because C# remainder and division truncate toward zero.
	/// </summary>
	public Position GetPosition(GameObject gObj)
	{
		int order = orderedPositions.IndexOf(gObj);

		int x = order % maxPerLine;
		int y = (int)(order / maxPerLine);

		return new Position(x, y);
	}

	/// <summary>
	/// Inverse of GetPosition for the same maxPerLine.
	/// </summary>
	public int GetOrder(Position pos)
	{
		int order = pos.x + pos.y * maxPerLine;
		return order;
	}

	public void InsertOrderedElement(GameObject gObj, int index)
	{
		orderedPositions.Insert(index, gObj);
	}

	public void AddOrderedElement(GameObject gObj)
	{
		orderedPositions.Add(gObj);
	}

	public void RemoveOrderedElement(GameObject gObj)
	{
		orderedPositions.Remove(gObj);
	}

	/// <summary>
	/// Returns gObj and every element after it in order; the list is empty when gObj is absent.
	/// </summary>
	public List<GameObject> getRightRelativeTo(GameObject gObj)
	{
		List<GameObject> list = new List<GameObject>();
		int gPos = orderedPositions.IndexOf(gObj);
		if (gPos >= 0 && gPos < orderedPositions.Count)
		{
			for (int i = gPos; i < orderedPositions.Count; i++)
			{
				list.Add(orderedPositions[i]);
			}
		}

		return list;
	}

	/// <summary>
	/// Get the active state of the specified object.
	/// </summary>

	bool GetActive (Transform t)
	{
		return (customGetActive != null) ? customGetActive(t) : NGUITools.GetActive(t.gameObject);
	}

	bool mReposition = false;
	UIPanel mPanel;
	bool mInitDone = false;

	/// <summary>
	/// Initialize the grid.
	/// </summary>
	void Init ()
	{
		mInitDone = true;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
	}

	/// <summary>
	/// Unity's Destroy takes effect at the end of the frame, so the object stays among the
	/// transform's children until then even though it has left the order list.
	/// </summary>
	public void DestroyElementFromTable(GameObject go)
	{
		orderedPositions.Remove(go);
		GameObject.Destroy(go);
	}

	private List<GameObject> localVar_tableList = new List<GameObject>();

	/// <summary>
	/// Rebuilds the order from the entries not in list, keeping their relative order, then destroys
	/// every object in list; localVar_tableList is a reused scratch buffer.
	/// </summary>
	public void DestroyElementFromTable(List<GameObject> list)
	{
		localVar_tableList.Clear();
		for (int i = 0; i < orderedPositions.Count; i++)
		{
			bool isReference = false;
			for (int j = 0; j < list.Count; j++)
			{
				if (orderedPositions[i] == list[j])
				{
					isReference = true;
					break;
				}
			}

			if (!isReference) { localVar_tableList.Add(orderedPositions[i]); }
		}

		for (int i = 0; i < list.Count; i++)
		{
			GameObject.Destroy(list[i]);
		}
		orderedPositions.Clear();
		orderedPositions.AddRange(localVar_tableList);
	}

    /// <summary>
    /// Hands out the live list itself; after a set, the grid's later edits act on the caller's
    /// list.
    /// </summary>
    public List<GameObject> orderedPositionsList
    {
        get
        {
            return orderedPositions;
        }
        set
        {
            orderedPositions = value;
        }
    }
    

	/// <summary>
	/// Renames each ordered object to its index, such as "0", "1" and "2".
	/// </summary>
	public void DebugPositions()
	{
		int i = 0;
		foreach (GameObject gObj in orderedPositions)
		{
			gObj.name = (i++).ToString();
		}
	}

	/// <summary>
	/// The first layout runs with animateSmoothly off so children snap into place instead of
	/// springing, then the setting is restored.
	/// </summary>
	void Start ()
	{
		if (!mInitDone)
		{
			Init();

			bool smooth = animateSmoothly;
			animateSmoothly = false;
			Reposition();
			animateSmoothly = smooth;
		}
		enabled = false;
	}

	void Update () { if (mReposition) Reposition(); enabled = false; }

	/// <summary>
	/// Uses the same formula as Reposition and keeps the object's z; in Vertical mode pos.x runs
	/// down and pos.y across.
	/// </summary>
	public void SetObjInPosition(GameObject obj, Position pos)
	{
		float z = obj.transform.localPosition.z;
		Vector3 v;
		if (arrangement == Arrangement.Horizontal)
			v = new Vector3(cellWidth * pos.x + cornerPadding.x, -cellHeight * pos.y - cornerPadding.y, z);
		else
			v = new Vector3(cellWidth * pos.y + cornerPadding.x, -cellHeight * pos.x - cornerPadding.y, z);

		obj.transform.localPosition = v;
	}


	/// <summary>
	/// Get the appropriate child element's position.
	/// </summary>

	public Position GetPotentialPositionForChild(GameObject gObj)
	{
		// Gives the (index, level) cell gObj would get in a sorted layout, counting only children
		// that pass ui_isActive on their FusionCreatureSlot; the dictionary lookup throws
		// KeyNotFoundException if gObj is not among them.
		Transform t = transform;
		List<Transform> list = new List<Transform>();
		Dictionary<Transform, Position> targetPositions = new Dictionary<Transform, Position>();

		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (Common.GoHelper.ui_isActive(child.GetComponent<FusionCreatureSlot>())) list.Add(child);
		}

		list.Sort((customSort != null) ? customSort : SortByName);

		int index = 0, level = 0;

		// Reposition all elements
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			targetPositions.Add(list[i], new Position(index, level));

			if ((++index) >= maxPerLine && maxPerLine > 0)
			{
				index = 0;
				level++;
			}
		}
		return targetPositions[gObj.transform];
	}

	/// <summary>
	/// Includes every child, active or not, in sorted order.
	/// </summary>
	public void SaveOrder()
	{
		localVar_SaveOrderList.Clear();
		orderedPositions.Clear();
		Transform t = transform;
        for (int i = 0; i < t.childCount; ++i)
		{
			localVar_SaveOrderList.Add(t.GetChild(i));
		}

		localVar_SaveOrderList.Sort((customSort != null) ? customSort : SortByName);
		for (var i = 0; i < localVar_SaveOrderList.Count; i++)
		{
			orderedPositions.Add(localVar_SaveOrderList[i].gameObject);
		}
	}

	/// <summary>
	/// string.Compare is culture-sensitive and character-wise, so "10" sorts before "2".
	/// </summary>
	public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }

	private List<Transform> localVar_SaveOrderList = new List<Transform>();

	/// <summary>
	/// Immediately reposition all children.
	/// </summary>

	[ContextMenu("Execute")]
    public void Reposition()
	{
		// Lazy Init ensures mPanel is looked up even if this runs before Start.
		if (!mInitDone) Init();

		mReposition = false;
		Transform t = transform;

		int index = 0, level = 0;

		orderedPositions.Clear();

		if (sorted)
		{
			List<Transform> list = new List<Transform>();

			for (int i = 0; i < t.childCount; ++i)
			{
				Transform child = t.GetChild(i);
				if (child && (!hideInactive || GetActive(child))) list.Add(child);
			}

			list.Sort((customSort != null) ? customSort : SortByName);

			// Reposition all elements
			for (int i = 0, imax = list.Count; i < imax; ++i)
			{
				Transform trans = list[i];
				if (!GetActive(trans) && hideInactive) continue;

				float z = trans.localPosition.z;
				Vector3 pos = (arrangement == Arrangement.Horizontal) ?
					new Vector3(cellWidth * index + cornerPadding.x, -cellHeight * level - cornerPadding.y, z) :
					new Vector3(cellWidth * level + cornerPadding.x, -cellHeight * index - cornerPadding.y, z);

				// SpringPosition animates toward pos over time, but only in play mode; in the
				// editor the position is set at once.
				if (animateSmoothly && Application.isPlaying)
					SpringPosition.Begin(trans.gameObject, pos, 15f);
				else
					trans.localPosition = pos;

				// Example: with maxPerLine 3 the fourth child wraps to index 0, level 1.
				if ((++index) >= maxPerLine && maxPerLine > 0)
				{
					index = 0;
					level++;
				}
			}
		}
		else
		{
			// Reposition all elements
			for (int i = 0; i < t.childCount; ++i)
			{
				Transform trans = t.GetChild(i);
				if (!GetActive(trans) && hideInactive) continue;

				float z = trans.localPosition.z;
				Vector3 pos = (arrangement == Arrangement.Horizontal) ?
					new Vector3(cellWidth * index + cornerPadding.x, -cellHeight * level - cornerPadding.y, z) :
					new Vector3(cellWidth * level + cornerPadding.x, -cellHeight * index - cornerPadding.y, z);

				if (animateSmoothly && Application.isPlaying)
					SpringPosition.Begin(trans.gameObject, pos, 15f);
				else
					trans.localPosition = pos;

				if ((++index) >= maxPerLine && maxPerLine > 0)
				{
					index = 0;
					level++;
				}
			}
		}
        // Runs after every child has a position so that the constraint sees the final layout.
        if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(t, true);
		if (onReposition != null) onReposition();
    }
}
