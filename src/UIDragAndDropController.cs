/*
 * Drags a sprite under the pointer. A start call creates the sprite on a plane near the camera,
 * Update moves it and records the last position and per-frame delta, and stopDragAndDrop destroys
 * it. The data object is carried along for whoever reads it on drop. The last component to wake
 * becomes the static instance.
 */
using UnityEngine;

public class UIDragAndDropController : MonoBehaviour
{
    /// <summary>
    /// Used for every sprite created; the atlas overload overwrites it, so later calls without an
    /// atlas keep using it.
    /// </summary>
    public UIAtlas atlas;
    private UIPanel _panel;
    private UISprite _draggedSprite;
    Plane _dragPlane;
    
    public bool isDragged { get; private set; }
    public Vector3 lastPosition { get; private set; }
    public Vector3 lastDelta { get; private set; }
    public object data { get; private set; }

    private static UIDragAndDropController _instance = null;
    public static UIDragAndDropController instance
    {
        get
        {
            return _instance;
        }
    }

    public void startDragAndDrop(UIAtlas atlas, string spriteName)
    {
        startDragAndDrop(atlas,spriteName,null);
    }
    public void startDragAndDrop(string spriteName)
    {
        startDragAndDrop(spriteName, null);
    }
    public void startDragAndDrop(UIAtlas atlas, string spriteName, object data)
    {
        this.atlas = atlas;
        startDragAndDrop(spriteName, data);
    }

	 public void startDragAndDrop(string spriteName, object data)
	 {
        // Starting while a drag is active ends the previous drag first and destroys its sprite.
        if(isDragged)
        {
            stopDragAndDrop();
        }

	    // The plane's normal points along -z, and it sits at z equal to 0.999 of the main camera's
	    // near clip distance.
	    _dragPlane = new Plane(Vector3.back,Vector3.forward * UICamera.mainCamera.nearClipPlane * 0.999f );
	    Vector3 onDragStartPosition = Vector3.zero;
        // If the pointer ray misses the plane, no sprite is made and the drag does not start.
        if(_getRaycastPoint(_dragPlane,ref onDragStartPosition))
        {
            _createSprite(spriteName,onDragStartPosition);
            lastPosition = onDragStartPosition;
            this.data = data;
            isDragged = true;
        }
    }
    public void stopDragAndDrop()
    {
        if(isDragged)
        {
            this.data = null;
            if (_draggedSprite != null)
                Destroy(_draggedSprite.gameObject);
            isDragged = false;
        }
    }

    /// <summary>
    /// Casts a ray from the current UI camera through the mouse position onto _dragPlane and writes
    /// the hit point.
    /// </summary>
    private bool _getRaycastPoint(Plane plane,ref Vector3 point)
    {
        float dist;
        Ray ray = UICamera.currentCamera.ScreenPointToRay(Input.mousePosition);
            
        if(_dragPlane.Raycast(ray, out dist))
        {
            point = ray.GetPoint(dist);
            return true;
        }
        return false;
    }

    private void _createPanel()
    {        
        // The panel is made once on the first drag, parented here and reused; only the sprites are
        // destroyed.
        if(_panel == null)
        {
            GameObject panelGO = new GameObject("Dragged object panel");
            panelGO.layer = UICamera.mainCamera.gameObject.layer;
            panelGO.transform.parent = transform;
            panelGO.transform.localScale = Vector3.one;
            _panel = panelGO.AddComponent<UIPanel>();
        }
    }
    private void _createSprite(string spriteName,Vector3 pos)
    {
        GameObject go = new GameObject("Dragged object");
        _createPanel();
        
        go.layer = UICamera.mainCamera.gameObject.layer;
	    go.transform.parent = _panel.transform;
	    go.transform.position = pos;

        _draggedSprite = go.AddComponent<UISprite>();
        _draggedSprite.atlas = atlas;
        _draggedSprite.spriteName = spriteName;
        _draggedSprite.MakePixelPerfect();
    }
    
    void Update()
    {
        if (isDragged)
        {
            Vector3 newPosition = Vector3.zero;            
            if (_getRaycastPoint(this._dragPlane, ref newPosition))
            {
                // Frames where the ray misses leave lastPosition and lastDelta unchanged.
                lastDelta = newPosition - lastPosition;
                lastPosition = newPosition;
                if (_draggedSprite != null)
                    _draggedSprite.transform.position = newPosition;
            }
        }
    }

    private void Awake()
    {
        _instance = this;
    }

}
