/*
 * Drives a free-flying camera from keyboard and mouse input, and keeps up to ten saved views. Each
 * frame Update resets the rotation to identity and runs the input handlers in a fixed order. The
 * yaw and pitch angle fields carry the orientation from one frame to the next, and snapshots store
 * those angles along with the position. Holding LeftShift with a digit saves a view, and holding
 * LeftAlt with a digit restores it.
 */
using UnityEngine;

public class EoFreeCamera : MonoBehaviour
{
    // Constants

    private const int MaxSnapshots = 10; // 0..9

    // Variables

    // Camera rotation
    float m_horzAngle;
    /// <summary>
    /// Kept within -90..90 degrees by GetRotationInput.
    /// </summary>
    float m_vertAngle;

    // Store snapshots
    Snapshot[] m_snapshots = new Snapshot[MaxSnapshots];

    /// <summary>
    /// Units per second, since each move step is scaled by Time.deltaTime.
    /// </summary>
    [SerializeField]
    float m_moveSpeed = 50.0f;

    /// <summary>
    /// Multiplier applied to the raw mouse axis delta before it is added to the angles.
    /// </summary>
    [SerializeField]
    float m_mouseSensitive = 1.8f;

    // Handle numeric keys
    static readonly KeyCode[] AlphanumericKeyCodes = 
    {
        KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2,
        KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5,
        KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8,
        KeyCode.Alpha9,
    };

    // Hold the camera position for the snapshot feature

    class Snapshot
    {
        public Snapshot(Vector3 position, float horzRotation, float vertRotation)
        {
            Position = position;
            HorzAngle = horzRotation;
            VertAngle = vertRotation;
        }

        public Vector3 Position { get; private set; }   // Position
        public float HorzAngle { get; private set; }    // Horz rotation
        public float VertAngle { get; private set; }    // Vert rotation
    }

    void Update()
    {
        // Camera control
        transform.rotation = Quaternion.identity;

        // Jump runs while the rotation is still identity, so Space always lifts along world up.
        // Movement runs after rotation, so WASD follows the view direction.
        GetJumpInput();
        GetRotationInput();
        GetMoveInput();
        GetSaveInput();
        GetLoadInput();
    }

    private void GetJumpInput()
    {
        if (Input.GetKey(KeyCode.Space) == true)
        {
            transform.Translate(Vector3.up * m_moveSpeed * Time.deltaTime);
        }
    }

    private void GetRotationInput()
    {
        m_horzAngle += Input.GetAxis("Mouse X") * m_mouseSensitive;
        m_vertAngle += Input.GetAxis("Mouse Y") * m_mouseSensitive;

        // Stops pitch at straight up or down. For example, 88 + 5 becomes 90, so the view cannot
        // flip over.
        m_vertAngle = Mathf.Clamp(m_vertAngle, -90.0f, 90.0f);

        // Because the rotation was reset this frame, these calls build an absolute orientation
        // from the summed angles rather than adding to last frame's rotation.
        transform.Rotate(Vector3.up, m_horzAngle);
        transform.Rotate(Vector3.left, m_vertAngle);
    }

    private void GetMoveInput()
    {
        // Translate camera through keypress behavior
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            transform.Translate(Vector3.forward * m_moveSpeed * Time.deltaTime);
        }

        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            transform.Translate(Vector3.left * m_moveSpeed * Time.deltaTime);
        }

        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            transform.Translate(Vector3.back * m_moveSpeed * Time.deltaTime);
        }

        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            transform.Translate(Vector3.right * m_moveSpeed * Time.deltaTime);
        }
    }

    private void GetSaveInput()
    {
        // Saving needs LeftShift held plus a digit pressed this frame, since GetKeyDown gives one
        // save per press.
        if (Input.GetKey(KeyCode.LeftShift) != true)
        {
            return;
        }

        // The array is ordered 0..9, so i is both the pressed digit and the slot. The lowest digit
        // pressed wins.
        for (int i = 0; i < AlphanumericKeyCodes.Length; i++)
        {
            if (Input.GetKeyDown(AlphanumericKeyCodes[i]) == true)
            {
                SaveCamera(i);
                break;
            }
        }
    }

    private void GetLoadInput()
    {
        if (Input.GetKey(KeyCode.LeftAlt) != true)
        {
            return;
        }

        for (int i = 0; i < AlphanumericKeyCodes.Length; i++)
        {
            if (Input.GetKeyDown(AlphanumericKeyCodes[i]) == true)
            {
                LoadCamera(i);
                break;
            }
        }
    }

    private void SaveCamera(int slotIndex)
    {
        if (0 <= slotIndex && slotIndex < MaxSnapshots)
        {
            m_snapshots[slotIndex] = new Snapshot(transform.position, m_horzAngle, m_vertAngle);
        }
        else
        {
            Debug.LogError("Invalid slot index: " + slotIndex);
        }      
    }

    private void LoadCamera(int slotIndex)
    {
        if (0 <= slotIndex && slotIndex < MaxSnapshots)
        {
            Snapshot snapshot = m_snapshots[slotIndex];
            // An unused slot is null, so loading it leaves the camera unchanged.
            if (snapshot != null)
            {
                transform.position = snapshot.Position;
                // Only the angles are restored here, and the next Update rebuilds the rotation
                // from them.
                m_horzAngle = snapshot.HorzAngle;
                m_vertAngle = snapshot.VertAngle;
            }
        }
        else
        {
            Debug.LogError("Invalid slot index: " + slotIndex);
        }
    }
}
