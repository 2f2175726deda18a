/*
 * Drags a unit's icon across the screen as a sprite that follows the mouse. startDragAndDrop
 * builds a plane just in front of the main camera, raycasts the mouse onto it and creates the
 * sprite in a panel made on first use. Update moves the sprite to the ray hit while a drag runs,
 * and stopDragAndDrop destroys it.
 */
using UnityEngine;

public class FusionDragController : MonoBehaviour
{
	
	#region Unity functions
	
	void Awake()
	{
		// Each Awake overwrites the static instance, so the most recently awakened controller is
		// the one returned.
		_instance = this;
	}
	
	#endregion
	
	#region Private fields

	[SerializeField]
	private UIAtlas atlas;
	private UIPanel m_panel;
	private UISprite m_draggedSprite;
	private Plane m_dragPlane;
	private static FusionDragController _instance;

	#endregion
	
	#region Public fields

	public bool isDragged { get; private set; }
	public UIUnitLayoutPanel unitPanel { private get; set; }

	public static FusionDragController instance
	{
		get { return _instance; }
	}

	public UIPanel Panel
	{
		get
		{
			if(m_panel == null)
				_createPanel();
			
			return m_panel;
		}
	}
	public UIAtlas Atlas { get { return atlas; } }

	#endregion

	#region Private methods

	#region Unity built-ins

	private void Update()
	{
		// The sprite follows only while unitPanel is assigned; a ray that misses the plane leaves
		// it where it was.
		if (!isDragged || unitPanel == null)
			return;
		Vector3 pos = Vector3.zero;
		if (!_getRaycastPoint(m_dragPlane, ref pos))
			return;

		if (m_draggedSprite != null)
			m_draggedSprite.transform.position = pos;
	}

	#endregion
	
	#region Helpers

	private bool _getRaycastPoint(Plane plane, ref Vector3 point)
	{
		float enter;
		Ray ray = UICamera.currentCamera.ScreenPointToRay(Input.mousePosition);

		if (m_dragPlane.Raycast(ray, out enter))
		{
			point = ray.GetPoint(enter);
			return true;
		}
		
		return false;
	}

	private void _createPanel()
	{
		if (m_panel != null)
			return;

		GameObject panelGo = new GameObject("Dragged object panel");
		panelGo.layer = UICamera.mainCamera.gameObject.layer;
		// The panel sits under the singleton on the main camera's layer.
		panelGo.transform.parent = _instance.transform;
		panelGo.transform.localScale = Vector3.one;
		m_panel = panelGo.AddComponent<UIPanel>();
	}

	private void _createSprite(string spriteName, Vector3 pos)
	{
		GameObject spriteGo = new GameObject("Dragged object");
		_createPanel();
		spriteGo.layer = UICamera.mainCamera.gameObject.layer;
		spriteGo.transform.parent = m_panel.transform;
		spriteGo.transform.position = pos;
		m_draggedSprite = spriteGo.AddComponent<UISprite>();
		m_draggedSprite.atlas = atlas;
		m_draggedSprite.spriteName = spriteName;
		m_draggedSprite.MakePixelPerfect();
	}

	#endregion

	#endregion
	
	#region Public methods

	public void startDragAndDrop(UnitInstance ui)
	{
		// The plane faces the camera just inside its near clip distance, so a near plane of 0.3
		// puts it at z 0.2997. If the mouse ray misses, no sprite is made and isDragged stays
		// false.
		m_dragPlane = new Plane(Vector3.back, Vector3.forward * UICamera.mainCamera.nearClipPlane * 0.999f);
		Vector3 pos = Vector3.zero;

		if (!_getRaycastPoint(m_dragPlane, ref pos))
			return;

		_createSprite(ui.UnitData.Icon, pos);
		
		isDragged = true;
	}

	public void stopDragAndDrop()
	{
		if (!isDragged)
			return;
		if (m_draggedSprite != null)
			Destroy(m_draggedSprite.gameObject);
		
		isDragged = false;
	}

	#endregion
}
