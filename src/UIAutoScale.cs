/*
 * Resizes the attached widget every frame, in the editor as well, to the bounds of _target
 * measured in the parent's space. For each enabled axis the new size is scale × bounds size +
 * offset, rounded to an int.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class UIAutoScale : MonoBehaviour
{
	[SerializeField] Transform _target = null; /// Target transform.
	
	[SerializeField] bool _X = true;
	[SerializeField] int _offsetX = 0; /// Offset in pixels.
	[SerializeField] float _scaleX = 1f; /// Factor for tuning scale.

	[SerializeField] bool _Y = true;
	[SerializeField] int _offsetY = 0; /// Offset in pixels.
	[SerializeField] float _scaleY = 1f; /// Factor for tuning scale.

	UIWidget _widget = null;

	void Awake()
	{
		_widget = GetComponent<UIWidget>();
	}

	void Update()
	{
		if(_widget && _target)
		{
			var result = NGUIMath.CalculateRelativeWidgetBounds(transform.parent, _target);

			if(_X)
			{
				// Example: with _scaleX 1.2, a bounds width of 100 and _offsetX 10, the width
				// becomes 130.
				_widget.width = Mathf.RoundToInt(_scaleX * result.size.x + _offsetX);
			}

			if(_Y)
			{
				_widget.height = Mathf.RoundToInt(_scaleY * result.size.y + _offsetY);
			}
		}
	}
}
