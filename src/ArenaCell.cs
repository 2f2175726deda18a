/*
 * Turns mouse input into click and hover events for one arena cell by casting a ray from the
 * battle camera against the cell's own collider every frame, and toggles the cell's highlight
 * object and collider. Enter and exit fire only when IsMouseOver changes, so each fires once per
 * hover, while up and down fire on the frame the left button changes during a hit.
 */
using UnityEngine;
using Veltelix.Battle;
using System;

public class ArenaCell : MonoBehaviour {

    private const float RaycastDistance = 100.0f;

    public event Action<ArenaCell> MouseUpEvent;
    public event Action<ArenaCell> MouseDownEvent;
    public event Action<ArenaCell> MouseEnterEvent;
    public event Action<ArenaCell> MouseExitEvent;
    
    [SerializeField]
    GameObject m_highlightEffect;
    [SerializeField]
    Collider m_collider;

    bool m_highlightActive;
    bool m_colliderActive = true;

    Camera m_camera;

    public bool IsMouseOver {get; private set;}

    public bool Highlight { get { return m_highlightActive; } set { SetHighlightActive(value); } }

    public bool ColliderActive { get { return m_colliderActive; } set { SetColliderActive(value); } }

    void Awake() {
        m_camera = Camera.main;
    }

    void Update() {

        // The camera is re-read every frame, replacing the one found in Awake, and no events are
        // raised while it is null.
        m_camera = CameraController.BattleCamera;

        if (m_camera == null || m_collider == null)
            return;

        // Turns the collider to face the camera before the raycast below.
        m_collider.transform.LookAt(m_camera.transform);
        
        if (Raycast()) {
            if (MouseUpEvent != null && Input.GetMouseButtonUp(0))
                    MouseUpEvent(this);
            if(MouseDownEvent != null && Input.GetMouseButtonDown(0))
                MouseDownEvent(this);
            if (MouseEnterEvent != null && !IsMouseOver)
                MouseEnterEvent(this);

            IsMouseOver = true;
        }
        else
        {
            if (MouseExitEvent != null && IsMouseOver)
                MouseExitEvent(this);

            IsMouseOver = false;
        }
    }

    bool Raycast()
    {
        Ray ray = m_camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        // Only this cell's collider is tested, so other objects in front don't block the hit; hits
        // farther than 100 units are ignored.
        return m_collider.Raycast(ray, out hit, RaycastDistance);
    }

    void SetHighlightActive(bool active)
    {
        // Does nothing when the state is unchanged, and with no highlight object the flag stays
        // false.
        if (m_highlightEffect == null || m_highlightActive == active)
            return;

        m_highlightEffect.SetActive(active);
        m_highlightActive = active;
    }

    void SetColliderActive(bool active)
    {
        // With no collider the flag keeps its initial value of true.
        if (m_collider == null || m_colliderActive == active)
            return;

        m_collider.enabled = active;
        m_colliderActive = active;
    }	
}
