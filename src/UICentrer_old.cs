/*
 * Centres this transform over its own widget bounds. A UIGrid or UITable on the same object first
 * repositions its children, then each selected local axis is shifted by the bounds centre measured
 * in the parent's space. This runs on every enable. It also runs, in edit mode too, when the
 * _centerNow box is ticked, and the box clears itself after one run.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UICentrer_old : MonoBehaviour
{
	public bool alignX
	{
		get { return _alignX; }
		set { _alignX = value; }
	}
	public bool alignY
	{
		get { return _alignY; }
		set { _alignY = value; }
	}
	public bool alignZ
	{
		get { return _alignZ; }
		set { _alignZ = value; }
	}

	// use in select unit panel
	[SerializeField] bool _alignX = false;
	[SerializeField] bool _alignY = false;
	[SerializeField] bool _alignZ = false;
	[SerializeField] bool _centerNow = false;
	[SerializeField] bool _sortTables = true;

	void _checkGridTable(bool sorted)
	{
		// A grid takes precedence over a table when both are present, and only one of them is
		// repositioned.
		var gridTable = GetComponent<UIGrid>();
		if(gridTable != null)
		{
			gridTable.sorted = sorted;
			gridTable.Reposition();
		}
		else
		{
			var table = GetComponent<UITable>();
			if(table != null)
			{
				table.sorted = sorted;
				table.Reposition();
			}
		}
	}

	public void align()
	{
		_checkGridTable(_sortTables);
		Transform thisTransform = transform;
		// Bounds are measured after repositioning so the centre reflects the new layout. For
		// example, with localPosition.x at 0 and bounds spanning -20 to 60, the centre is 20, x
		// becomes -20, and the content then spans -40 to 40.
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(thisTransform.parent, thisTransform);
		
		thisTransform.localPosition = new Vector3(_alignX ? (thisTransform.localPosition.x - bounds.center.x) : thisTransform.localPosition.x, 
		                                                _alignY ? (thisTransform.localPosition.y - bounds.center.y) : thisTransform.localPosition.y, 
		                                                _alignZ ? (thisTransform.localPosition.z - bounds.center.z) : thisTransform.localPosition.z);
	}

	void OnEnable()
	{
        align();
	}

	void Update()
	{
		if(_centerNow)
		{
			align();
			_centerNow = false;
		}
	}
}
