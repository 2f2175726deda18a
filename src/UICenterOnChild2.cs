using UnityEngine;

/// <summary>
/// Lives beside a scroll view and, when a drag ends or Recenter is called, springs the content so
/// that the child nearest to the middle of the panel stands in the middle. onCenteredChanged is
/// called when that child is another one than before.
/// </summary>
[RequireComponent(typeof(UIScrollView))]
public class UICenterOnChild2 : MonoBehaviour
{
	[SerializeField]
	private float _springStrength = 8f;

	public System.Action onCenteredChanged;

	public GameObject centeredObject { get; private set; }

	private UIScrollView _scrollView;

	private UIScrollView scrollView
	{
		get
		{
			if (_scrollView == null)
				_scrollView = GetComponent<UIScrollView>();
			return _scrollView;
		}
	}

	void Start()
	{
		scrollView.onDragFinished += Recenter;
	}

	public void Recenter()
	{
		Transform content = transform;
		Vector3[] corners = scrollView.panel.worldCorners;
		Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;

		Transform closest = null;
		float closestDistance = float.MaxValue;
		for (int i = 0; i < content.childCount; i++)
		{
			Transform child = content.GetChild(i);
			if (!child.gameObject.activeInHierarchy)
				continue;
			float distance = (child.position - panelCenter).sqrMagnitude;
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closest = child;
			}
		}

		if (closest == null)
			return;

		// The offset is taken in the space the content moves in, and only along the directions the
		// scroll view can move.
		Transform space = content.parent != null ? content.parent : content;
		Vector3 offset = space.InverseTransformPoint(closest.position) - space.InverseTransformPoint(panelCenter);
		if (!scrollView.canMoveHorizontally)
			offset.x = 0f;
		if (!scrollView.canMoveVertically)
			offset.y = 0f;
		offset.z = 0f;

		scrollView.currentMomentum = Vector3.zero;
		SpringPanel.Begin(gameObject, content.localPosition - offset, _springStrength);

		GameObject previous = centeredObject;
		centeredObject = closest.gameObject;
		if (previous != centeredObject && onCenteredChanged != null)
			onCenteredChanged();
	}
}
