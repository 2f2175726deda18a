// Stand-in for the UI kit's event system: UICamera (the camera that sends presses, clicks and drags
// to the objects they land on, as messages) and UIEventListener (turns those messages into
// delegate calls). Events come through SimulateOnPressEvent and SimulateOnClickEvent, and from the
// pointer (mouse button 0) over the colliders the UI cameras' cameras draw; each is sent to its
// object and to genericEventHandler. A press selects its object (OnSelect), as a text input
// needs to take the typing.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ClickNotification
    {
        None,
        Always,
        BasedOnDelta,
    }

    /// <summary>One pointer: where it is, what it pressed and what it is over now.</summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public GameObject pressed;
        public GameObject current;
        public bool dragStarted;
        public ClickNotification clickNotification = ClickNotification.Always;
    }

    /// <summary>Every enabled UI camera.</summary>
    public static List<UICamera> list = new List<UICamera>();

    /// <summary>The pointer of the event being sent; null between events.</summary>
    public static MouseOrTouch currentTouch;

    /// <summary>The camera that sends the current event.</summary>
    public static Camera currentCamera;

    /// <summary>What the last ray that hit a collider hit.</summary>
    public static RaycastHit lastHit;

    public static Vector2 lastTouchPosition;

    /// <summary>The object the pointer is over.</summary>
    public static GameObject hoveredObject;

    /// <summary>The object the last press selected: it gets OnSelect(true), the one before OnSelect(false).</summary>
    public static GameObject selectedObject;

    /// <summary>An object that gets every event as well as the object it is for.</summary>
    public static GameObject genericEventHandler;

    private readonly MouseOrTouch mTouch = new MouseOrTouch();

    /// <summary>The camera of the first UI camera.</summary>
    public static Camera mainCamera
    {
        get { return list.Count > 0 ? list[0].cachedCamera : null; }
    }

    public Camera cachedCamera
    {
        get { return GetComponent<Camera>(); }
    }

    /// <summary>The UI camera whose camera draws the layer, or null.</summary>
    public static UICamera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (UICamera cam in list)
        {
            Camera c = cam.cachedCamera;
            if (c != null && (c.cullingMask & mask) != 0)
                return cam;
        }
        return null;
    }

    /// <summary>Sends a message to go and to the generic event handler.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null)
            return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        if (genericEventHandler != null && genericEventHandler != go)
            genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// A press (true) or release (false) of the pointer on go. A release over the object that was
    /// pressed is also a click, unless the press's clickNotification was set to None.
    /// </summary>
    public void SimulateOnPressEvent(GameObject go, bool pressed)
    {
        Begin(go);
        if (pressed)
        {
            mTouch.pressed = go;
            mTouch.dragStarted = false;
            mTouch.clickNotification = ClickNotification.Always;
            Notify(go, "OnPress", true);
            if (selectedObject != go)
            {
                Notify(selectedObject, "OnSelect", false);
                selectedObject = go;
                Notify(go, "OnSelect", true);
            }
        }
        else
        {
            GameObject wasPressed = mTouch.pressed;
            Notify(wasPressed ?? go, "OnPress", false);
            if (wasPressed == go && mTouch.clickNotification != ClickNotification.None)
                Notify(go, "OnClick", null);
            mTouch.pressed = null;
        }
        End();
    }

    /// <summary>A press and release on go: its press and click messages.</summary>
    public void SimulateOnClickEvent(GameObject go)
    {
        SimulateOnPressEvent(go, true);
        SimulateOnPressEvent(go, false);
    }

    private void Begin(GameObject go)
    {
        mTouch.current = go;
        hoveredObject = go;
        currentTouch = mTouch;
        currentCamera = cachedCamera;
        lastTouchPosition = mTouch.pos;
    }

    private void End()
    {
        currentTouch = null;
        currentCamera = null;
    }

    /// <summary>
    /// The pointer (mouse button 0) as the first UI camera reads it each frame: a press goes to the
    /// nearest collider under it on the layers of the first camera whose ray meets one (the world's
    /// objects through the world camera's UI camera), a release goes to what was pressed.
    /// </summary>
    private void Update()
    {
        if (list.Count == 0 || list[0] != this)
            return;
        bool down = Input.GetMouseButtonDown(0);
        if (!down && !Input.GetMouseButtonUp(0))
            return;
        foreach (UICamera cam in list.ToArray())
        {
            Camera c = cam.cachedCamera;
            RaycastHit[] hits = c == null ? new RaycastHit[0] : Physics.RaycastAll(c.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity, c.cullingMask);
            if (hits.Length == 0)
                continue;
            lastHit = hits[0];
            cam.mTouch.pos = Input.mousePosition;
            cam.SimulateOnPressEvent(hits[0].collider.gameObject, down);
            return;
        }
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}

/// <summary>Calls its delegates when its object gets the UI camera's messages.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject draggedObject);
    public delegate void StringDelegate(GameObject go, string text);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public FloatDelegate onScroll;
    public VectorDelegate onDrag;
    public ObjectDelegate onDrop;
    public StringDelegate onInput;
    public KeyCodeDelegate onKey;

    protected virtual void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
    protected virtual void OnClick() { if (onClick != null) onClick(gameObject); }
    protected virtual void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
    protected virtual void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
    protected virtual void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    protected virtual void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
    protected virtual void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
    protected virtual void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
    protected virtual void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }
    protected virtual void OnInput(string text) { if (onInput != null) onInput(gameObject, text); }
    protected virtual void OnKey(KeyCode key) { if (onKey != null) onKey(gameObject, key); }
}
