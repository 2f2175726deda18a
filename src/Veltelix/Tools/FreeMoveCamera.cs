/*
 * Editor-style free camera. Each frame, Update picks a mode from Left Alt and the mouse buttons
 * and locks the cursor while any mode is active. It applies scroll-wheel zoom even in None, then
 * runs the handler for the active mode. Orientation lives in m_horzAngle and m_vertAngle and is
 * rebuilt from identity. The handlers and the HorzAngle/VertAngle setters all share those two
 * fields.
 */
using UnityEngine;

namespace Veltelix.Tools
{
	[RequireComponent(typeof(Camera))]
	public class FreeMoveCamera : MonoBehaviour
	{
		[SerializeField]
		private float m_moveSpeed = 15.0f;

		[SerializeField]
		private float m_zoomSpeed = 50.0f;

		[SerializeField]
		private float m_mouseSensitive = 60.0f;

		[SerializeField]
		private float m_rotateAroundDistance = 10.0f;

		private float m_horzAngle;
		private float m_vertAngle;
		private Camera m_camera;
		private Mode m_mode;

		public float HorzAngle
		{
			get { return m_horzAngle; }
			set
			{
				// The remainder keeps the sign, so 370 becomes 10 and -370 becomes -10.
				m_horzAngle = value % 360; 
				UpdateRotation();
			}
		}

		public float VertAngle
		{
			get { return m_vertAngle; }
			set
			{
				// Keeps the pitch just short of straight up or down.
				m_vertAngle = Mathf.Clamp(value, -89.9f, 89.9f);
				UpdateRotation();
			}
		}

		public float Fov
		{
			get { return m_camera.fieldOfView; }
			set { m_camera.fieldOfView = value; }
		}

		public Camera CameraComponent
		{
			get { return m_camera; }
		}

		private void Awake()
		{
			m_camera = GetComponent<Camera>();
		}

		private void OnDisable()
		{
			// Releases the cursor so disabling the camera never leaves it locked.
			Screen.lockCursor = false;
		}

		private void Update()
		{
			// update the mode
			if (Input.GetKey(KeyCode.LeftAlt))
			{
				// While FreeMove is active, holding Alt does not change the mode. Otherwise, with
				// Alt held, the left button wins over the right.
				if (m_mode != Mode.FreeMove)
				{
					if (Input.GetMouseButton(0)) m_mode = Mode.RotateAround;
					else if (Input.GetMouseButton(1)) m_mode = Mode.Zoom;
					else m_mode = Mode.None;
				}
			}
			else
			{
				if (m_mode == Mode.Zoom || m_mode == Mode.RotateAround)
				{
					// After Alt is released, Zoom or RotateAround continues only while the right
					// button is held.
					if (!Input.GetMouseButton(1)) m_mode = Mode.None;
				}
				else
				{
					m_mode = Input.GetMouseButton(1) ? Mode.FreeMove : Mode.None;
				}
			}
			Screen.lockCursor = (m_mode != Mode.None);

			GetScrollWheelZoomInput();

			if (m_mode == Mode.None) return;

			// Clamped every active frame, so out-of-range Inspector values are corrected before
			// use.
			ClampEditableParameters();
			
			if (m_mode == Mode.FreeMove)
			{
				// Resetting the rotation makes E/Q move along world up. WASD then moves along the
				// view rebuilt by GetRotationInput.
				transform.rotation = Quaternion.identity;
				GetUpAndDownInput();
				GetRotationInput();
				GetMoveInput();
			}
			else if (m_mode == Mode.RotateAround)
			{
				GetRotateAroundInput();
			}
			else if (m_mode == Mode.Zoom)
			{
				GetMouseZoomInput();
			}
		}

		private void ClampEditableParameters()
		{
			m_moveSpeed = Mathf.Clamp(m_moveSpeed, 1.0f, 1000.0f);
			m_zoomSpeed = Mathf.Clamp(m_zoomSpeed, 1.0f, 1000.0f);
			m_mouseSensitive = Mathf.Clamp(m_mouseSensitive, 1.0f, 1000.0f);
			m_rotateAroundDistance = Mathf.Clamp(m_rotateAroundDistance, 1.0f, 100.0f);
		}

		private void GetUpAndDownInput()
		{
			if (Input.GetKey(KeyCode.E))
				transform.Translate(Vector3.up*m_moveSpeed*Time.deltaTime);

			if (Input.GetKey(KeyCode.Q))
				transform.Translate(Vector3.down*m_moveSpeed*Time.deltaTime);
		}

		private void GetRotationInput()
		{
			m_horzAngle += Input.GetAxis("Mouse X")*m_mouseSensitive*Time.deltaTime;
			m_vertAngle += Input.GetAxis("Mouse Y")*m_mouseSensitive*Time.deltaTime;
			m_horzAngle %= 360;
			m_vertAngle = Mathf.Clamp(m_vertAngle, -89.9f, 89.9f);

			// Yaw about up, then pitch about the local left axis, starting from the identity
			// rotation set in Update.
			transform.Rotate(Vector3.up, m_horzAngle);
			transform.Rotate(Vector3.left, m_vertAngle);
		}

		private void GetMoveInput()
		{
			if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
				transform.Translate(Vector3.forward*m_moveSpeed*Time.deltaTime);

			if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
				transform.Translate(Vector3.left*m_moveSpeed*Time.deltaTime);

			if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
				transform.Translate(Vector3.back*m_moveSpeed*Time.deltaTime);

			if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
				transform.Translate(Vector3.right*m_moveSpeed*Time.deltaTime);
		}
		
		private void GetRotateAroundInput()
		{
			m_horzAngle += Input.GetAxis("Mouse X") * m_mouseSensitive * Time.deltaTime;
			m_vertAngle += Input.GetAxis("Mouse Y") * m_mouseSensitive * Time.deltaTime;
			m_horzAngle %= 360;
			m_vertAngle = Mathf.Clamp(m_vertAngle, -89.9f, 89.9f);

			// Orbits a pivot m_rotateAroundDistance ahead. The camera steps to the pivot,
			// re-rotates, and steps back, so with a distance of 10 the point 10 units ahead stays
			// fixed.
			transform.Translate(Vector3.forward*m_rotateAroundDistance);
			UpdateRotation();
			transform.Translate(Vector3.back*m_rotateAroundDistance);
		}

		private void GetMouseZoomInput()
		{
			// Moving the mouse right narrows the field of view and moving it up widens it. The
			// field of view itself is not clamped here.
			m_camera.fieldOfView -= Input.GetAxis("Mouse X") * m_zoomSpeed * Time.deltaTime;
			m_camera.fieldOfView += Input.GetAxis("Mouse Y") * m_zoomSpeed * Time.deltaTime;
		}

		private void GetScrollWheelZoomInput()
		{
            // Scaled by both speeds. For example, 0.1 * 50 * 15 * 0.016 gives a change of 1.2
            // degrees in one frame.
            m_camera.fieldOfView -= Input.GetAxis("Mouse ScrollWheel") * m_zoomSpeed * m_moveSpeed * Time.deltaTime;
		}

		private void UpdateRotation()
		{
			// Applies the angles in the same order as GetRotationInput, so the setters and the
			// orbit agree with free-move orientation.
			transform.rotation = Quaternion.identity;
			transform.Rotate(Vector3.up, m_horzAngle);
			transform.Rotate(Vector3.left, m_vertAngle);
		}

		private enum Mode
		{
			None,
			FreeMove,
			RotateAround,
			Zoom,
		}
	}
}
