/*
 * Orbits a Unity camera around a separate "Camera Center" object using a horizontal angle, a
 * vertical angle, a zoom distance, a roll and a field of view. Each LateUpdate turns mouse or
 * touch input into axis velocities, decays them, caps them and applies dead zones, then converts
 * them into per-frame rotation and zoom deltas for UpdateTransform, which rebuilds the pose from
 * scratch. In the arena scene, drags orbit the camera and pinches zoom it. In the metagame scene,
 * drags slide the center across a ground plane with momentum. SetParameters snaps to a preset, and
 * BlendParameters springs toward one; keyframed clips and queued clips play on a hidden helper
 * object whose pose is copied to the camera, and a tweened helper object adds shake offsets.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EoCamera : MonoBehaviour {

  /// <summary>
  /// Multiplied by deltaTime to form the lerp fraction that turns axis velocities into per-frame
  /// deltas in LateUpdate.
  /// </summary>
  private const float CAMERA_SPEED = 3f;
  /// <summary>
  /// The smallest vertical velocity limit, which GetVertDamping returns at either angle bound.
  /// </summary>
  private const float MIN_AXIS_SPEED_Y = 2f;
  /// <summary>
  /// The smallest zoom velocity limit, 0.4, which GetZoomDamping returns at either zoom bound.
  /// </summary>
  private const float MIN_AXIS_SPEED_Z = (MIN_AXIS_SPEED_Y / 5f);

  /// <summary>
  /// Dead zone for rotation velocities: ClampAxisInput zeroes any value inside ±0.2.
  /// </summary>
  private const float CLAMP_AXIS = 0.2f;
  /// <summary>
  /// Dead zone for zoom velocity, ±0.01.
  /// </summary>
  private const float CLAMP_ZOOM = CLAMP_AXIS / 20f;
  /// <summary>
  /// Scales raw input; for example, a Mouse X of 1 gives 1 × 175 × 0.02 = 3.5 added to m_axisX.
  /// </summary>
  private const float SPEED_RATE = 2f / 100f; // speed rate for update tick

  /// <summary>
  /// Holds a clip and its start pose between PlayQueued and the dequeue in UpdateAnimation.
  /// </summary>
  private class AnimQueueItem {
    public AnimQueueItem(AnimationClip clip, Vector3 startPos, Quaternion startRot) {
      Clip = clip;
      StartPos = startPos;
      StartRot = startRot;
    }

    public AnimationClip Clip { get; private set; }
    public Vector3 StartPos { get; private set; }
    public Quaternion StartRot { get; private set; }
  }

  public enum Scene {
    ARENA,
    METAGAME
  }

  public enum Mode {
    NORMAL,
    LOCKED
  }

  /// <summary>
  /// EVERYTHING is MOVEMENT | ZOOMING; LateUpdate tests single bits with &amp; and clears them with
  /// ^.
  /// </summary>
  [Flags]
  public enum LockState {
    NOTHING = 0,
    MOVEMENT = 1,
    ZOOMING = 2,
    EVERYTHING = 3
  }

  /// <summary>
  /// LOCKED stops UpdateTransform from applying input deltas and limits, and makes the arena lock
  /// everything.
  /// </summary>
  [SerializeField] private Mode m_mode;

  /// <summary>
  /// True while AnimationStep springs the pose toward the targets stored by CreateAnimation.
  /// </summary>
  private bool m_isBeingAnimated;
  /// <summary>
  /// Flipping this turns CurrHorzAngle by 180 degrees, so the camera looks from the opposite side.
  /// </summary>
  private bool m_isAgressor = true;
  private float m_animationHorzAngle;
  private float m_animationVertAngle;
  private float m_animationZLocalAngle;
  private float m_animationZoom;
  private float m_animationFov;
  private Vector3 m_animationCenterPos = Vector3.zero;
  /// <summary>
  /// One tolerance shared by every unit checked: world distance, degrees, zoom and FOV.
  /// </summary>
  private float m_animationEpsilon = 1f;

  private const float ExpectedWidth  = 640.0f;
  private const float ExpectedHeight = 960.0f;

  // how much the lock on the boss causes the camera to deviate from it's target focused position
  private const float FOCUS_FORCE = 4f;

  private float m_zoomBeforeLockOnBoss = 0f;
  private Vector3 m_posBeforeLockOnBoss = Vector3.zero;
  /// <summary>
  /// While true, LateUpdate springs CurrZoom toward LockOntoBossZoom instead of reading pinch
  /// input.
  /// </summary>
  private bool m_lockedOnBoss = false;

  public Scene CameraForScene;

  /// <summary>
  /// While true, the arena locks everything, drags are ignored and rotation deltas are not
  /// recomputed; MoveTo sets it for the length of its tween.
  /// </summary>
  public bool isLocked = false;

  /// <summary>
  /// When false, and no spring blend runs, LateUpdate only drives clip playback and shake.
  /// </summary>
  [System.NonSerialized] public bool Enabled = true;
  public bool ShowDebugGui = true;
  public Camera SecondCamera;
  public Camera UnitBubbleCamera;

  /// <summary>
  /// In the metagame scene, these angles overwrite the current ones at the start of every
  /// LateUpdate.
  /// </summary>
  public Data.MetagameData.EoCameraParameters CameraParams;

  /// <summary>
  /// The current pose; UpdateTransform reads these each time it rebuilds the transform.
  /// </summary>
  public float CurrVertAngle   = 35.0f;
  public float CurrHorzAngle   = 87.0f;
  public float CurrZoom        = 30.0f;
  public float CurrFov         = 65.0f;

  /// <summary>
  /// Input multipliers applied together with SPEED_RATE to raw mouse and pinch deltas.
  /// </summary>
  public float HorzAccelerate  = 175.0f;
  public float VertAccelerate  = 100.0f;
  public float ZoomAccelerate  = 900.0f;

  // arena camera movement reqs
  public float MinVertAngle    = 32.0f;
  public float MaxVertAngle    = 52f;
  public float MinZoomDistance = 18f;
  public float MaxZoomDistance = 45f;

  /// <summary>
  /// Applied last in UpdateTransform, as a self-space rotation about Vector3.left.
  /// </summary>
  public float LocalRotateZ    = -7.0f; // Rotation in the end local coord of Z
  public bool IsAgressor {
    get {
      return m_isAgressor;
    }

    set {
      if ( m_isAgressor != value ) {
        // Tests the old flag before assigning the new one; either branch turns the view by half a
        // circle.
        CurrHorzAngle = !m_isAgressor ? CurrHorzAngle + 180 : CurrHorzAngle - 180;
        m_isAgressor = value;
        UpdateTransform();
      }
    }
  }

  /// <summary>
  /// The position the center object gets when Awake creates it; SetParameters also stores here.
  /// </summary>
  public Vector3 CenterStartPos = Vector3.zero;

  /// <summary>
  /// Applies depth of field at once, then lets AnimationStep spring toward the rest; AnimationStep
  /// runs only from the arena update.
  /// </summary>
  public void BlendParameters( EoCameraParameters.Params prms ) {
    Vector3 center = prms.center;
    float horzAngle = prms.horzAngle;
    float vertAngle = prms.vertAngle;
    float zoom = prms.zoom;
    float fov = prms.fov;
    float localZAngle = prms.localZAngle;

    if ( m_postEffect != null ) {
      m_postEffect.DOFApature = prms.dofApature;
      m_postEffect.DOFDelta = prms.dofDelta;
    }

    // Zeroes the leftover drag and zoom velocities so they do not add to the blend.
    ResetMotion();

    CreateAnimation( center, horzAngle, vertAngle, localZAngle, zoom, fov );
    m_mode = prms.locked ? Mode.LOCKED : Mode.NORMAL;
  }

  /// <summary>
  /// Snaps to the preset right away, with no spring.
  /// </summary>
  public void SetParameters( EoCameraParameters.Params prms ) {
    ResetMotion();

    CenterStartPos = prms.center;
    CurrHorzAngle = prms.horzAngle;
    CurrVertAngle = prms.vertAngle;
    CurrZoom = prms.zoom;
    CurrFov = prms.fov;

    LocalRotateZ = prms.localZAngle;

    if ( m_postEffect != null ) {
      m_postEffect.DOFApature = prms.dofApature;
      m_postEffect.DOFDelta = prms.dofDelta;
    }

    // The center does not exist before Awake; in that case only CenterStartPos keeps the value,
    // for CreateCameraCenter.
    if ( m_center != null )
      m_center.transform.position = prms.center;

    m_mode = prms.locked ? Mode.LOCKED : Mode.NORMAL;

    // In NORMAL mode this also clamps the new vertical angle and zoom to the arena limits.
    UpdateTransform();
  }

  private void ResetMotion() {
    m_axisX = 0.0f;
    m_axisY = 0.0f;
    m_axisZ = 0.0f;
    m_zDistance = 0f;
  }

  /// <summary>
  /// DeltaAngle compares angles across the wrap, so 359 and 1 differ by 2 and not 358.
  /// </summary>
  private bool CheckAnimationFinished() {
    float distPos = (m_center.transform.position - m_animationCenterPos).magnitude;

    float deltaHorzAngle = Mathf.Abs( Mathf.DeltaAngle( CurrHorzAngle, m_animationHorzAngle ) );
    float deltaVertAngle = Mathf.Abs( Mathf.DeltaAngle( CurrVertAngle, m_animationVertAngle ) );
    float deltaZAngle = Mathf.Abs( Mathf.DeltaAngle( LocalRotateZ, m_animationZLocalAngle ) );

    float deltaZoom = Mathf.Abs( CurrZoom - m_animationZoom );
    float deltaFov = Mathf.Abs( CurrFov - m_animationFov );

    if ( distPos < m_animationEpsilon &&
        deltaHorzAngle < m_animationEpsilon &&
        deltaVertAngle < m_animationEpsilon &&
        deltaZAngle < m_animationEpsilon &&
        deltaZoom < m_animationEpsilon &&
        deltaFov < m_animationEpsilon )
      return true;

    return false;
  }

  private void CreateAnimation( Vector3 centerPos, float horzAngle, float vertAngle, float zRotate, float zoom, float fov ) {
    m_animationCenterPos = centerPos;
    m_animationHorzAngle = horzAngle;
    m_animationVertAngle = vertAngle;
    m_animationZLocalAngle = zRotate;
    m_animationZoom = zoom;
    m_animationFov = fov;

    m_isBeingAnimated = true;
  }

  /// <summary>
  /// SpringLerp with strength 4 only approaches its target, so the epsilon check ends the blend;
  /// for a zoom going from 30 to 40, it stops once the zoom is above 39, without snapping.
  /// </summary>
  private void AnimationStep() {
    if ( m_isBeingAnimated ) {
      m_center.transform.position = NGUIMath.SpringLerp( m_center.transform.position, m_animationCenterPos, 4f, Time.deltaTime );

      CurrHorzAngle = NGUIMath.SpringLerpAngle( CurrHorzAngle, m_animationHorzAngle, 4f, Time.deltaTime );
      CurrVertAngle = NGUIMath.SpringLerpAngle( CurrVertAngle, m_animationVertAngle, 4f, Time.deltaTime );
      LocalRotateZ = NGUIMath.SpringLerpAngle( LocalRotateZ, m_animationZLocalAngle, 4f, Time.deltaTime );
      CurrZoom = NGUIMath.SpringLerp( CurrZoom, m_animationZoom, 4f, Time.deltaTime );
      CurrFov = NGUIMath.SpringLerp( CurrFov, m_animationFov, 4f, Time.deltaTime );

      m_isBeingAnimated = !CheckAnimationFinished();
    }
  }

  public float CurrZoomP {
    get {
      return CurrZoom;
    }
    set {
      CurrZoom = value;
    }
  }

  // ----------
  // TweenSets
  // ----------
  public bool IsMoveFrom { get { return m_iTweenMoveFrom != null; } }
  public bool IsRotateFrom { get { return m_iTweenRotateFrom != null; } }

  public bool isBeingAnimated {
    get {
      return m_isBeingAnimated;
    }
    set {
      m_isBeingAnimated = value;
    }
  }

  /// <summary>
  /// False until OnEnable has created the Animation component.
  /// </summary>
  public bool IsAnimPlaying {
    get {
      return m_animation == null ? false : m_animation.isPlaying;
    }
  }

  // -----------
  // LockState
  // -----------
  [SerializeField] private LockState m_lockState;

  public LockState CurrLockState {
    get {
      return m_lockState;
    }
    set {
      m_lockState = value;
    }
  }

  /// <summary>
  /// UpdateTransform resets both transforms to this identity before applying the angles, so
  /// rotations never accumulate.
  /// </summary>
  private readonly Quaternion CAMERA_START_ROT = Quaternion.identity;

  private bool m_inversion = false;
  private bool m_isZooming = false;

  /// <summary>
  /// Per-frame deltas written by LateUpdate and consumed by UpdateTransform.
  /// </summary>
  private float m_xRotation = 0;
  private float m_yRotation = 0;
  private float m_zDistance = 0;
  /// <summary>
  /// Axis velocities that build up from input and decay through GetSlowedAxis.
  /// </summary>
  private float m_axisX = 0.0f;
  private float m_axisY = 0.0f;
  private float m_axisZ = 0.0f;

  private GameObject m_center;

  private bool m_dragging;
  private float m_moveDistance;

  /// <summary>
  /// True on the first pressed frame, or when a finger is added; that frame's mouse delta is
  /// discarded so the camera does not jump.
  /// </summary>
  private bool m_firstTouch = true;
  private float m_prevTouchCount;

  /// <summary>
  /// Caps on axis velocity, applied before the dead zones.
  /// </summary>
  private float MAX_AXIS_SPEED_X = 36.0f;
  private float MAX_AXIS_SPEED_Y = 30.0f;
  private float MAX_AXIS_SPEED_Z = 15.0f;

  /// <summary>
  /// Extra zoom on screens taller than 3:2; see UpdateTransform.
  /// </summary>
  [SerializeField] private float AspectZoomCoefficient = 1.3f;

  private Vector3 m_mouseDownPos = Vector3.zero;
  /// <summary>
  /// The horizontal plane y = 0, used for drag hits and for GetWorldPosAtScreenPos.
  /// </summary>
  private Plane m_groundPlane = new Plane( Vector3.up, Vector3.zero );

  /// <summary>
  /// The fraction of each drag delta that moves the center; 1 keeps the grabbed ground point under
  /// the cursor.
  /// </summary>
  [SerializeField] private float m_draggingCoeff = 1.0F;

  /// <summary>
  /// Built up during a metagame drag and spent after release, damped at the pressed or released
  /// rate.
  /// </summary>
  private Vector3 m_momentum = Vector3.zero;
  [SerializeField] private float m_momentumCoeff = 0.3f;
  [SerializeField] private float m_momentumDampPressed = 16f;
  [SerializeField] private float m_momentumDampLoose = 8f;

  // camera damping
  private float m_vertSpring = 4.4f;
  private float m_vertSpringAngle = 0.8f;
  private float m_zoomSpring = 1.3f;
  private float m_zoomSpringDistance = 0.8f;

  /// <summary>
  /// The camera starts 10 units below the center before the zoom and the rotations are applied.
  /// </summary>
  private Vector3 CENTER_TO_CAMERA_DIRECTION = new Vector3( 0.0f, -10.0f, 0.0f );
  /// <summary>
  /// -1 means no pinch is in progress, so the next two-finger frame only records the finger
  /// distance.
  /// </summary>
  private float m_prevTouchDistance = -1;
  /// <summary>
  /// Metagame only: false while InputMode is off or the tutorial locks the camera, which skips
  /// input and the transform update.
  /// </summary>
  private bool enableMovement = true;
  private Queue<AnimQueueItem> m_animQueue = new Queue<AnimQueueItem>();

  void Awake() {
    camera.fieldOfView = CurrFov;

    camera.nearClipPlane = NEAR_CLIP_PLANE;
    camera.farClipPlane = FAR_CLIP_PLANE;

    // Clears the UI layer bit, so this camera does not render UI.
    camera.cullingMask &= ~(1 << EoUIRoot.UI_LAYER);

    m_center = CreateCameraCenter();

    if ( m_center == null ) {
      Debug.LogError( "Assert! Camera center == null" );
      Debug.Break();
    }

    m_postEffect = GetComponent<IOSPostEffects>();

    // Tests MonoBehaviour.enabled, not the Enabled field.
    if ( enabled )
      UpdateTransform();

    // The metagame camera needs an EoCameraMetagameSpring; MoveTo and the intro method toggle it.
    if ( CameraForScene == Scene.METAGAME && GetComponent<EoCameraMetagameSpring>() == null ) {
      this.gameObject.AddComponent<EoCameraMetagameSpring>();
    }
  }

  /// <summary>
  /// Builds the helper hierarchy once. The root, "Camera Anim Direction", is placed at a start pose
  /// by WaitAndPlay; the child holds the Animation, and UpdateAnimation copies the child's world
  /// pose to the camera.
  /// </summary>
  void OnEnable() {
    if ( m_animation == null ) {
      m_animObject = new GameObject( "Camera Anim Direction" );
      var anim = new GameObject( "Camera Animation" );
      anim.transform.parent = m_animObject.transform;
      anim.transform.position = transform.position;
      anim.transform.rotation = transform.rotation;
      m_animation = anim.AddComponent<Animation>();
      m_animatedParams = anim.AddComponent<EoCameraAnimatedParams>();
    }
  }

  private GameObject CreateCameraCenter() {
    GameObject go = new GameObject();

    if ( go != null ) {
      go.name = "Camera Center";
      go.transform.position = CenterStartPos;
    }

    return go;
  }

  /// <summary>
  /// In NORMAL mode with no blend running, this adds the deltas, wraps at 360 and clamps the
  /// vertical angle. It then places the camera 10 below the center, moves it back by the zoom,
  /// orbits it about the center around world right and then world up, applies the roll and adds the
  /// shake.
  /// </summary>
  public void UpdateTransform() {
    if ( m_mode == Mode.NORMAL && !m_isBeingAnimated ) {
      CurrVertAngle = ( CurrVertAngle + m_xRotation ) % 360.0f;
      CurrHorzAngle = ( CurrHorzAngle + m_yRotation ) % 360.0f;
      CurrVertAngle = Mathf.Clamp( CurrVertAngle, MinVertAngle, MaxVertAngle );
    }

    // Yaws the center to CurrHorzAngle, starting from identity.
    m_center.transform.rotation = CAMERA_START_ROT;
    m_center.transform.Rotate( Vector3.up, CurrHorzAngle );

    transform.position = m_center.transform.position + CENTER_TO_CAMERA_DIRECTION;
    transform.rotation = CAMERA_START_ROT;

    if ( CameraForScene == Scene.ARENA ) {
      camera.fieldOfView = CurrFov;
    }

    // Zoom changes
    CurrZoom += m_zDistance;

    if ( m_mode == Mode.NORMAL && !m_isBeingAnimated ) {
      CurrZoom = Mathf.Clamp( CurrZoom, MinZoomDistance, MaxZoomDistance );
    }

    if ( CurrZoom != float.NaN ) {
      float zoom = CurrZoom;
      if ( CameraForScene == Scene.ARENA ) {
        // On a 1080×1920 portrait screen the ratio is 1.778, so zoom 30 becomes 30 × (1 + 0.185 ×
        // 1.3) ≈ 37.2.
        float ratio = ( float )Screen.height / ( float )Screen.width;
        if ( ratio > 1.5f ) {
          zoom = zoom * ( 1 + ( ratio / 1.5f - 1 ) * AspectZoomCoefficient );
        }
      }
      transform.Translate( Vector3.back * zoom );
    }

    // Horz/Vert angles rotations
    transform.RotateAround( m_center.transform.position, Vector3.right, CurrVertAngle );
    transform.RotateAround( m_center.transform.position, Vector3.up, CurrHorzAngle );
    transform.Rotate( Vector3.left, LocalRotateZ, Space.Self );

    // update part animation and shake offset
    UpdateShake();

    // Animate camera with position and rotation defined by camera animation
    if ( m_animObject != null ) {
      // LateUpdate returns before reaching this while a clip plays, so the start pose set by
      // WaitAndPlay stays in place during playback.
      m_animObject.transform.position = Vector3.zero;
      m_animObject.transform.rotation = Quaternion.identity;
    }
  }

  /// <summary>
  /// The shake object's world x and y, tweened around the origin, become self-space offsets; x is
  /// mirrored through Vector3.left.
  /// </summary>
  private void UpdateShake() {
    if ( m_shake != null ) {
      transform.Translate( Vector3.left * m_shake.transform.position.x, Space.Self );
      transform.Translate( Vector3.up * m_shake.transform.position.y, Space.Self );
    }
  }

  /// <summary>
  /// Called only from the disabled branch of LateUpdate. While a clip plays it copies the clip's
  /// pose and FOV; once the clip stops, it starts the next queued item.
  /// </summary>
  private void UpdateAnimation() {
    if ( m_animObject == null || m_animation == null )
      return;

    if ( m_animation.isPlaying ) {
      transform.position = m_animation.transform.position;
      transform.rotation = m_animation.transform.rotation;
      camera.fieldOfView = m_animatedParams.Fov;
    }
    else if ( m_animQueue.Count != 0 ) {
      var item = m_animQueue.Dequeue();
      PlayAnim(item.Clip, item.StartPos, item.StartRot, null);
    }
  }

  /// <summary>
  /// Returns 0 on a first-touch frame, so the mouse delta built up before the press is ignored.
  /// </summary>
  private float GetInputAxisX( bool firstTouch ) {
    float axis = Input.GetAxis( "Mouse X" ) * HorzAccelerate * SPEED_RATE;

    if ( !firstTouch ) {
      return axis;
    }
    else {
      return 0.0f;
    }
  }

  /// <summary>
  /// Predicts the angle from the pending delta; input that would push further past a bound becomes
  /// 0. With the minimum at 32 and the angle at 31.5, downward input is dropped but upward input
  /// passes.
  /// </summary>
  private float GetInputAxisY( bool firstTouch ) {
    bool overLowBound = ( MinVertAngle > CurrVertAngle + m_xRotation );
    bool overHighBound = ( MaxVertAngle < CurrVertAngle + m_xRotation );

    float axis = -Input.GetAxis( "Mouse Y" ) * VertAccelerate * SPEED_RATE;

    if ( m_inversion ) {
      axis = -axis;
    }

    if ( ( axis < 0 && overLowBound != false ) || ( axis > 0 && overHighBound != false ) ) {
      axis = 0;
    }

    if ( !firstTouch ) {
      return axis;
    }
    else {
      return 0.0f;
    }
  }

  /// <summary>
  /// Pinch zoom. When the zoom is already at a limit it returns 0 at once, leaving
  /// m_prevTouchDistance and the lock flags untouched.
  /// </summary>
  private float GetInputAxisZ() {
    bool overLowLimit = ( CurrZoom - m_zDistance <= MinZoomDistance );
    bool overHighLimit = ( CurrZoom - m_zDistance >= MaxZoomDistance );

    if ( overLowLimit || overHighLimit ) {
      return 0;
    }

    float axis = 0;

    // 2 fingers - distance changed
    if ( Input.touchCount > 1 ) {
      Touch touch1 = Input.touches[0];
      Touch touch2 = Input.touches[1];
      float currDistance = Vector2.Distance( touch1.position, touch2.position );

      if ( m_prevTouchDistance < 0 ) {
        m_prevTouchDistance = currDistance;
      }

      // Spreading the fingers gives a negative value, which zooms in; going from 200 to 210 px
      // gives -10 × 900 × 0.02 = -180, later capped to -15.
      axis = ( m_prevTouchDistance - currDistance ) * ZoomAccelerate * SPEED_RATE;
      m_prevTouchDistance = currDistance;

      // Blocks drag rotation while two fingers are down; LateUpdate reads zoom input before mouse
      // input, so this takes effect in the same frame.
      m_lockState |= LockState.MOVEMENT;
      m_isZooming = true;

      return axis;
    }
    else {
      if ( m_isZooming ) {
        // After a pinch drops below two fingers, further zoom input is blocked until every finger
        // lifts.
        m_lockState |= LockState.ZOOMING;
      }

      m_prevTouchDistance = -1;
      return axis;
    }
  }

  /// <summary>
  /// Moves axis toward zero by slowingRate × 3 × deltaTime and returns 0 inside the dead band or
  /// when it would cross zero. For axis 5, rate 5 and dt 0.02, it returns 4.7.
  /// </summary>
  private float GetSlowedAxis( float axis, float axisLowBound, float slowingRate ) {
    if ( axisLowBound < 0 ) {
      axisLowBound = Mathf.Abs( axisLowBound );
    }

    if ( axis > -axisLowBound && axis < axisLowBound ) {
      return 0;
    }

    int sign = ( axis > 0 ) ? -1 : 1;
    float result = axis + slowingRate * 3.0f * Time.deltaTime * sign;

    int newSign = ( result > 0 ) ? -1 : 1;

    // if axis sign has changed, return zero value
    return ( sign != newSign ) ? 0 : result;
  }

  /// <summary>
  /// Rebuilds the lock from scratch each frame, so any bits set in earlier frames are dropped here.
  /// </summary>
  private void ArenaCamUpdate() {
    if ( EoUIRoot.uiRoot != null ) {
      m_lockState = ( m_mode != Mode.NORMAL || m_isBeingAnimated ||
                     UIGlobalEventReceiver.isPressed || UIDragAndDropController.instance.isDragged || isLocked )
                    ? LockState.EVERYTHING
                    : LockState.NOTHING;

      if ( FusionDragController.instance != null && FusionDragController.instance.isDragged ) {
        m_lockState = LockState.EVERYTHING;
      }
    }
    else {
      m_lockState = ( m_mode != Mode.NORMAL || m_isBeingAnimated ) ? LockState.EVERYTHING : LockState.NOTHING;
    }

    AnimationStep();
  }

  private void MetagameCamUpdate() {
    enableMovement = MetagameLocation.InputMode == WorldGrid.WorldGridCore.InputMode.ON &&
                     !GameTutorial.CameraLocked;
  }

  /// <summary>
  /// Order: metagame overrides, the disabled path, an early return while a clip plays, the
  /// per-scene update, zoom input, touch bookkeeping, drag or rotation input, springs and limits,
  /// delta computation, and finally UpdateTransform.
  /// </summary>
  void LateUpdate() {
    // Update from script variable or another script;
    // CameraParams is a parameter from another script;
    // Whether script is now enabled (or camera animation is playing)
    if ( CameraForScene == Scene.METAGAME && CameraParams != null ) {
      CurrVertAngle = CameraParams.vertAngle;
      CurrHorzAngle = CameraParams.horzAngle;
      LocalRotateZ = CameraParams.localZAngle;
    }

    if ( !Enabled && !m_isBeingAnimated ) {
      UpdateAnimation();

      if ( IsAnimPlaying ) {
        UpdateShake();
      }
      else {
        UpdateShake();
      }

      return;
    }

    if ( IsAnimPlaying )
      return;

    switch ( CameraForScene ) {
      case Scene.ARENA:
        ArenaCamUpdate();
        break;

      case Scene.METAGAME:
        MetagameCamUpdate();
        if ( !enableMovement ) {
          return;
        }
        break;

      default:
        Debug.LogError( string.Format( "Case for {0} not implemented", CameraForScene ) );
        break;
    }

    if ( m_lockedOnBoss ) {
      // Springs toward LockOntoBossZoom at strength LockOntoBossStrength, in place of pinch input.
      CurrZoom = NGUIMath.SpringLerp( CurrZoom, LockOntoBossZoom, LockOntoBossStrength, Time.deltaTime );
    }
    // Zoom state changes
    else if ( ( m_lockState & LockState.ZOOMING ) != LockState.ZOOMING ) {
      m_axisZ += GetInputAxisZ();

      if ( m_axisZ != 0f ) {
        m_axisZ = GetSlowedAxis( m_axisZ, 0.1f, Mathf.Abs( m_axisZ ) );
      }
    }
    // Runs on every path, including lock-on and blocked zoom, so leftover zoom velocity still
    // decays.
    if ( m_axisZ != 0f ) {
      m_axisZ = GetSlowedAxis( m_axisZ, 0.1f, Mathf.Abs( m_axisZ ) );
    }

    // You have touch you screen all ready,
    // and now you touch again it'll be the first (but on the multitouch scale)
    if ( Input.touchCount > m_prevTouchCount ) {
      m_firstTouch = true;
    }

    m_prevTouchCount = Input.touchCount;

    // Once every finger has lifted, the ZOOMING and MOVEMENT bits are cleared; ^ clears a bit only
    // because each is checked as set first.
    if ( Input.touchCount == 0 ) {
      if ( ( m_lockState & LockState.ZOOMING ) == LockState.ZOOMING ) {
        m_lockState = m_lockState ^ LockState.ZOOMING;
      }

      m_isZooming = false;

      if ( ( m_lockState & LockState.MOVEMENT ) == LockState.MOVEMENT ) {
        m_lockState = m_lockState ^ LockState.MOVEMENT;
      }
    }

    if ( Input.GetMouseButton( 0 ) &&
        ( ( m_lockState & LockState.MOVEMENT ) != LockState.MOVEMENT ) && isLocked == false ) {
      if ( CameraForScene == Scene.METAGAME ) {
        // Metagame drag. With DraggingCoeff 1 the center moves by exactly the hit delta and
        // m_mouseDownPos stays put, so the same ground point stays under the cursor; smaller
        // coefficients move the center by coefficient × delta.
        var ray = camera.ScreenPointToRay( Input.mousePosition );
        float dist;

        if ( m_dragging ) {
          m_groundPlane.Raycast( ray, out dist );
          var delta = m_mouseDownPos - ray.GetPoint( dist );
          var mouse = ray.GetPoint( dist ) + (1f - DraggingCoeff) * delta;

          // Distance built up over the press; IsMoving compares it to a threshold.
          m_moveDistance += Vector3.Distance( m_mouseDownPos, mouse );

          m_center.transform.position += m_mouseDownPos - mouse;
          m_momentum += DraggingCoeff * delta * m_momentumCoeff;
          m_mouseDownPos = ray.GetPoint( dist ) + DraggingCoeff * delta;
        }
        else if ( Input.GetMouseButtonDown( 0 ) ) {
          m_moveDistance = 0;
          m_dragging = true;
          m_groundPlane.Raycast( ray, out dist );
          m_mouseDownPos = ray.GetPoint( dist );
          m_momentum = Vector3.zero;
        }

        NGUIMath.SpringDampen( ref m_momentum, m_momentumDampPressed, Time.deltaTime );
      }
      else if ( CameraForScene == Scene.ARENA ) {
        // mouse input
        m_axisX += GetInputAxisX( m_firstTouch );
        m_axisY += GetInputAxisY( m_firstTouch );

        // if there is no input - decrease speed and set it to zero
        m_axisX = GetSlowedAxis( m_axisX, 0.1f, Mathf.Abs( m_axisX ) );
        m_axisY = GetSlowedAxis( m_axisY, 0.1f, Mathf.Abs( m_axisY ) );
      }
      else {
        Debug.LogError( "Not implemented" );
      }
      if ( m_firstTouch ) {
        m_firstTouch = false;
      }
    }
    else {
      // After release, the stored momentum keeps sliding the center, and the rotation velocities
      // decay at 4 + |axis| / 10; axis 20 at 50 fps loses 0.36 per frame.
      if ( CameraForScene == Scene.METAGAME ) {
        m_center.transform.position += NGUIMath.SpringDampen( ref m_momentum, m_momentumDampLoose, Time.deltaTime );
      }

      if ( m_axisX != 0f ) {
        m_axisX = GetSlowedAxis( m_axisX, 0.1f, 4.0f + Mathf.Abs( m_axisX ) / 10.0f );
      }
      if ( m_axisY != 0f ) {
        m_axisY = GetSlowedAxis( m_axisY, 0.1f, 4.0f + Mathf.Abs( m_axisY ) / 10.0f );
      }

      m_firstTouch = true;
      m_dragging = false;
    }

    // Rotation change
    if ( m_mode == Mode.NORMAL && !m_isBeingAnimated && !isLocked ) {
      CheckVertSpringAngle();

      // The zoom spring is skipped during a pinch, unless everything is locked.
      if ( !m_isZooming || ( m_lockState & LockState.EVERYTHING ) == LockState.EVERYTHING ) {
        CheckZoomSpringDistance();
      }

      m_axisX = Mathf.Clamp( m_axisX, -MAX_AXIS_SPEED_X, MAX_AXIS_SPEED_X );
      m_axisY = Mathf.Clamp( m_axisY, -MAX_AXIS_SPEED_Y, MAX_AXIS_SPEED_Y );
      m_axisZ = Mathf.Clamp( m_axisZ, -MAX_AXIS_SPEED_Z, MAX_AXIS_SPEED_Z );

      // Cap first, then the dead zone, so small residual velocities stop completely.
      m_axisX = ClampAxisInput( m_axisX, CLAMP_AXIS );
      m_axisY = ClampAxisInput( m_axisY, CLAMP_AXIS );
      m_axisZ = ClampAxisInput( m_axisZ, CLAMP_ZOOM );

      // Reducing of zoom axisY damping value
      float maxReducedDamping = GetVertDamping();
      float reducedAxisY = Mathf.Clamp( m_axisY, -maxReducedDamping, maxReducedDamping );

      // Letting axisZ value to increase with zoom
      float zoomDamping = GetZoomDamping();
      float modifiedAxisZ = Mathf.Clamp( m_axisZ, -zoomDamping, zoomDamping );

      // Assigning motion control values
      m_yRotation = Mathf.LerpAngle( 0.0f, m_axisX, CAMERA_SPEED * Time.deltaTime );
      m_xRotation = Mathf.LerpAngle( 0.0f, reducedAxisY, CAMERA_SPEED * Time.deltaTime );
      m_zDistance = Mathf.LerpAngle( 0.0f, modifiedAxisZ, CAMERA_SPEED * Time.deltaTime );
    }

    // Some other camers settings
    if ( CameraForScene == Scene.METAGAME ) {
      if ( enableMovement ) {
        UpdateTransform();
      }
    }
    else if ( CameraForScene == Scene.ARENA ) {
      UpdateTransform();
    }
  }

  /// <summary>
  /// The distance from the nearer bound is 0 at either bound and half the range at the middle. With
  /// limits 32 and 52, angle 42 gives 2 + 10 × 2.8 = 30 and angle 37 gives 16.
  /// </summary>
  private float GetVertDamping() {
    float maxDamping = 2f;
    float halfDistance = ( MaxVertAngle - MinVertAngle ) / 2.0f;
    float angleDist = CurrVertAngle - MinVertAngle;

    if ( angleDist < 0 ) {
      Debug.LogError( "Assert!" );
    }

    float distance = halfDistance - ( angleDist > halfDistance
        ? Mathf.Abs( halfDistance - angleDist ) : Mathf.Abs( angleDist - halfDistance ) );

    if ( distance != 0 ) {
      float deltaDamping = ( MAX_AXIS_SPEED_Y - MIN_AXIS_SPEED_Y ) / halfDistance;
      maxDamping = MIN_AXIS_SPEED_Y + distance * deltaDamping;
    }

    return maxDamping;
  }

  /// <summary>
  /// Same shape for zoom: with limits 18 and 45, zoom 31.5 gives 0.4 + 13.5 × (14.6 / 13.5) = 15,
  /// and zoom 18 gives 0.4.
  /// </summary>
  private float GetZoomDamping() {
    float maxDamping = MIN_AXIS_SPEED_Z;
    float halfDistance = ( MaxZoomDistance - MinZoomDistance ) / 2.0f;
    float zoom = CurrZoom - MinZoomDistance;

    if ( zoom < 0 ) {
      Debug.LogError( "Assert!" );
    }

    float distance = halfDistance - ( zoom > halfDistance
        ? Mathf.Abs( halfDistance - zoom ) : Mathf.Abs( zoom - halfDistance ) );

    if ( distance != 0 ) {
      float deltaDamping = ( MAX_AXIS_SPEED_Z - MIN_AXIS_SPEED_Z ) / halfDistance;
      maxDamping = MIN_AXIS_SPEED_Z + distance * deltaDamping;
    }

    return maxDamping;
  }

  /// <summary>
  /// Overrides m_axisY only while the button is up, so the user can hold the angle near a bound.
  /// </summary>
  private void CheckVertSpringAngle() {
    bool overLowBound = CurrVertAngle < MinVertAngle + m_vertSpringAngle;
    bool overHigthBound = CurrVertAngle > MaxVertAngle - m_vertSpringAngle;
    bool isMouseButtonPressed = Input.GetMouseButton( 0 );

    if ( overLowBound && !isMouseButtonPressed ) {
      m_axisY = m_vertSpring;
    }
    if ( overHigthBound && !isMouseButtonPressed ) {
      m_axisY = -m_vertSpring;
    }
  }

  /// <summary>
  /// Unlike the vertical spring, this acts even while the button is held.
  /// </summary>
  private void CheckZoomSpringDistance() {
    bool overLowBound = CurrZoom < ( MinZoomDistance + m_zoomSpringDistance );
    bool overHigthBound = CurrZoom > ( MaxZoomDistance - m_zoomSpringDistance );

    if ( overLowBound ) {
      m_axisZ = m_zoomSpring;
    }
    if ( overHigthBound ) {
      m_axisZ = -m_zoomSpring;
    }
  }

  private float ClampAxisInput( float axisValue, float clampValue ) {
    if ( axisValue < clampValue && axisValue > -clampValue ) {
      return 0;
    }
    else {
      return axisValue;
    }
  }

  /// <summary>
  /// Move the camera out from him's starting position to a given position
  /// Designed for usage during intro, zooming out to enable readers to get a view of the entire island.
  /// </summary>
  /// <param name="island"></param>
  /// <param name="maxSize"></param>
  public void IntroAutoCompleteZomeOutOnIsland(GameObject island, float maxSize) {
    EoCameraMetagameSpring metagameSpring = GetComponent<EoCameraMetagameSpring>();

    if (metagameSpring) {
      metagameSpring.enabled = false;
    }

    float moveTime = GameParamStorage.mgEffectsParam.autoBuildZoomOutDuration;
    float delayTime = GameParamStorage.mgEffectsParam.cameraMoveDelay;
    float zoomOutDist = GameParamStorage.mgEffectsParam.autoBuildZoomOutDistance;
    Vector3 endRot = GameParamStorage.mgEffectsParam.islandRotation;

    MaxZoomDistance =  zoomOutDist + 2;

		TgTween.ValueTo(camera, "fieldOfView", IntroBossTable.Instance.cameraStartFov, 
			moveTime, delayTime, false, null, null, null);

		TgTween.ValueTo( UnitBubbleCamera, "fieldOfView", IntroBossTable.Instance.cameraStartFov,
			moveTime, delayTime, false, null, null, null);

    iTween.MoveTo(
      gameObject,
      iTween.Hash(
        "delay", delayTime,
        "position", IntroBossTable.Instance.cameraStartPos,
        "time", moveTime,
        "easetype", GameParamStorage.mgEffectsParam.cameraMoveEaseType
      )
    );

    iTween.RotateTo(
      gameObject,
      iTween.Hash(
        "delay", delayTime,
        "rotation", IntroBossTable.Instance.cameraStartRot,
        "time", moveTime,
        "easetype", GameParamStorage.mgEffectsParam.cameraMoveEaseType
      )
    );

    TgTween.MoveTo(island.transform, IntroBossTable.Instance.islandStartPos, moveTime, delayTime,
      false, Space.World, GameParamStorage.mgEffectsParam.islandMoveCurve,
      null, null, null, null, null);

    iTween.RotateTo(
      island,
      iTween.Hash(
        "delay", delayTime,
        "rotation", endRot,
        "time", moveTime,
        "easetype", GameParamStorage.mgEffectsParam.islandRotationEaseType
      )
    );

    TgTween.ScaleTo(island.transform, GameParamStorage.mgEffectsParam.finalSphereSize / maxSize * Vector3.one,
      moveTime, delayTime, false, GameParamStorage.mgEffectsParam.islandMoveCurve, null, null, null);
  }

  /// <summary>
  /// Null clips are ignored; queued clips start only through UpdateAnimation, so only while Enabled
  /// is false.
  /// </summary>
  public void PlayQueued( AnimationClip animationClip, Vector3 startPos, Quaternion startRot ) {
    if ( animationClip == null ) {
      return;
    }

    m_animQueue.Enqueue( new AnimQueueItem( animationClip, startPos, startRot ) );
  }

  /// <summary>
  /// Stopping the running clip also clears the queue, so queued items are lost when a new clip
  /// starts early.
  /// </summary>
  public void PlayAnim( AnimationClip animationClip, Vector3 startPos, Quaternion startRot, Action onStart ) {
    if ( m_animation.isPlaying ) {
      Debug.LogWarning("Camera: Animation already playing");
      StopAnim();
    }

    var state = GetAnimationState(animationClip);
    if ( state == null ) {
      Debug.LogError( "Camera: PlayAnimation failed" );
      return;
    }

    StartCoroutine( WaitAndPlay( state, startPos, startRot, onStart ) );
  }

  /// <summary>
  /// Starts from the camera's current pose instead of a given one.
  /// </summary>
  public void PlayAnim( AnimationClip animationClip, Action onStart ) {
    if ( m_animation.isPlaying ) {
      Debug.LogWarning("Camera: Animation already playing");
      StopAnim();
    }

    var state = GetAnimationState(animationClip);
    if ( state == null ) {
      Debug.LogError( "Camera: PlayAnimation failed" );
      return;
    }

    StartCoroutine( WaitAndPlay( state, onStart ) );
  }

  public void StopAnim() {
    m_animQueue.Clear();
    m_animation.Stop();
  }

  /// <summary>
  /// Adds a clip under its own name on first use; a later clip with the same name gets the state
  /// already stored.
  /// </summary>
  private AnimationState GetAnimationState( AnimationClip animationClip ) {
    if ( animationClip == null ) {
      Debug.LogError( "Camera: PlayAnimation failed" );
      return null;
    }

    var clipName = animationClip.name;
    var state = m_animation[ clipName ];

    if ( state == null ) {
      m_animation.AddClip( animationClip, clipName );
      state = m_animation[ clipName ];
    }

    return state;
  }

  /// <summary>
  /// Freezes the state, waits a frame, places the root at the start pose and plays, waits one more
  /// frame, then restores the speed and calls onStart.
  /// </summary>
  IEnumerator WaitAndPlay( AnimationState animationState, Vector3 startPos, Quaternion startRot, Action onStart ) {
    float speed = animationState.speed;
    animationState.speed = 0.0f;

    yield return null;

    m_animObject.transform.position = startPos;
    m_animObject.transform.rotation = startRot;
    m_animation.clip = animationState.clip;
    m_animation.Play();

    yield return null;

    animationState.speed = speed;

    if ( onStart != null ) {
      onStart();
    }
  }

  /// <summary>
  /// Same sequence, but the root takes the camera's pose at the frame playback begins.
  /// </summary>
  IEnumerator WaitAndPlay( AnimationState animationState, Action onStart ) {
    float speed = animationState.speed;
    animationState.speed = 0.0f;

    yield return null;

    m_animObject.transform.position = transform.position;
    m_animObject.transform.rotation = transform.rotation;
    m_animation.clip = animationState.clip;
    m_animation.Play();

    yield return null;

    animationState.speed = speed;

    if ( onStart != null ) {
      onStart();
    }
  }

  // Used for getting outside camera parameters
  public Vector3 GetWorldPosAtScreenPos( Vector2 scrPos ) {
    Ray ray = camera.ScreenPointToRay( Vector2.Scale( scrPos, new Vector2( camera.pixelWidth, camera.pixelHeight ) ) );
    float enter;

    m_groundPlane.Raycast( ray, out enter );

    var result = ray.GetPoint( enter );

    return result;
  }

  /***************************************/
  /*           SECONDARY MOVINGS         */
  /***************************************/

  public void MoveTo( Vector3 position, float time, AnimationCurve easeCurve, Action onComplete = null ) {
    SpringPosition spring = GetComponent<SpringPosition>();

    if ( spring != null ) {
      spring.enabled = false;
    }

    position = position + m_center.transform.position - GetWorldPosAtScreenPos( new Vector2( 0.5f, 0.5f ) );

    // Input and the metagame spring stay off until the tween's completion callback turns them back
    // on.
    isLocked = true;
    GetComponent<EoCameraMetagameSpring>().enabled = false;
    Action onCompleteLocal = delegate () {
      isLocked = false;
      GetComponent<EoCameraMetagameSpring>().enabled = true;

      if ( onComplete != null ) {
        onComplete();
      }
    };

    TgTween.MoveTo( m_center.transform, position, time, 0.0f, false,
                    Space.World, easeCurve, null, null, null, null, onCompleteLocal );
  }

  /// <summary>
  /// Replaces any running shake; iTween moves a fresh helper around the origin, UpdateShake reads
  /// its position, and the completion callback removes it.
  /// </summary>
  public void Shake( float shakeX, float shakeY, float shakeTime, float shakeDelay, iTween.EaseType easeType ) {
    if ( m_shake != null ) {
      Destroy( m_shake );
    }

    m_shake = new GameObject( "Shake position" );
    m_shake.transform.position = Vector3.zero;
    m_shake.transform.rotation = Quaternion.identity;

    iTween.ShakePosition( m_shake,
                          iTween.Hash(
                            "x", shakeX,
                            "y", shakeY,
                            "z", 0,
                            "time", shakeTime,
                            "delay", shakeDelay,
                            "easetype", easeType,
                            "oncomplete", ( Action<object> )( x => {
      Destroy( m_shake );
      m_shake = null;
    } )
                          ) );
  }

  public void Shake() {
    Shake( ShakeX, ShakeY, ShakeTime, 0, ShakeEaseType );
  }

  /// <summary>
  /// m_moveDistance builds up during a metagame drag, resets on the next press and keeps its value
  /// after release.
  /// </summary>
  public bool IsMoving( float epsilon ) {
    return m_moveDistance > epsilon;
  }

  public bool IsMoving() {
    return IsMoving( 0.5f );
  }

  public bool IsDragged() {
    return m_dragging;
  }

  public GameObject GetCenterObject() {
    return m_center;
  }

  public float DraggingCoeff {
    get {
      return m_draggingCoeff;
    }
    set {
      m_draggingCoeff = value;
    }
  }

  // Shake variables
  public float ShakeX = 1.0f;
  public float ShakeY = 1.0f;
  public float ShakeTime = 1.0f;
  public iTween.EaseType ShakeEaseType = iTween.EaseType.easeInQuint;

  // for shake create GameObject, which moved on iTween.ShakePosition
  private GameObject m_shake;

  // for movingTo use
  private GameObject m_iTweenMoveFrom;
  private GameObject m_iTweenRotateFrom;

  // animation of moving camera from one position to another etc
  private GameObject m_animObject;
  private Animation m_animation;

  /// <summary>
  /// Applied to the camera in Awake.
  /// </summary>
  private const float FAR_CLIP_PLANE = 600f;
  private const float NEAR_CLIP_PLANE = 3f;

  // Animation of camera between points
  private EoCameraAnimatedParams m_animatedParams;
  private IOSPostEffects m_postEffect;

  public float LockOntoBossZoom = 23.0f;
  public float LockOntoBossStrength = 4.0f;

  /// <summary>
  /// The helpers from OnEnable are not children of the camera, so they are destroyed here: first
  /// the child holding the Animation, then the root.
  /// </summary>
  void OnDestroy() {
    if ( m_animation != null ) {
      DestroyImmediate( m_animation.gameObject );
      m_animation = null;
    }

    if ( m_animObject != null ) {
      DestroyImmediate( m_animObject.gameObject );
      m_animObject = null;
    }
  }
}
