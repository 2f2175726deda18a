/*
 * Runs scripted camera moves made of weighted, randomly chosen tasks arranged in nested groups,
 * and keeps the camera aimed, focused, shaken and scaled every frame. A caller passes a dotted
 * path to ExecuteTask, which walks the TaskGroup tree, picks one Task and starts its coroutine.
 * That coroutine runs MoveTo, LookAt, ValueTo and WaitForSeconds actions in order and waits on
 * them according to their end type. The actions share state with the controller through its
 * current waypoint and lookpoint, which LateUpdate reads to keep the camera aimed and the
 * depth-of-field focus set. Only one task runs at a time, because starting a task stops every
 * coroutine on the component.
 */
namespace TweenCam
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class CameraController : MonoBehaviour
    {
        [SerializeField]
        private Camera m_camera;
        [SerializeField]
        private TaskGroup m_mainGroup = new TaskGroup("Tasks");
        [SerializeField]
        private CameraWaypoint m_startWaypoint;
        [SerializeField]
        private CameraLookpoint m_startLookpoint;
        /// <summary>
        /// Reference screen size in pixels; only the height-to-width ratio of the two is used,
        /// 960/640 = 1.5 with these defaults.
        /// </summary>
        [SerializeField]
        private float m_expectedWidth = 640f;
        [SerializeField]
        private float m_expectedHeight = 960f;
        /// <summary>
        /// Share of the extra height ratio turned into waypoint-folder scale: 1 applies all of it,
        /// 0 keeps the folder at scale 1.
        /// </summary>
        [SerializeField]
        private float m_aspectCorrection = 1f;
        [SerializeField]
        private GameObject m_waypointsFolder;
        [SerializeField]
        private float m_onEnableTaskDelay;
        /// <summary>
        /// An empty name disables the automatic task on enable.
        /// </summary>
        [SerializeField]
        private string m_onEnableTaskName = string.Empty;
        [SerializeField]
        private bool m_debugLog;
        /// <summary>
        /// Set by the most recently enabled controller; OnDisable does not clear it.
        /// </summary>
        private static CameraController m_instance;
        private IOSPostEffects m_dof;
        private CameraWaypoint m_currentWaypoint;
        private CameraLookpoint m_currentLookpoint;
        /// <summary>
        /// Helper object that iTween shakes in world space; only its frame-to-frame movement is
        /// copied onto the camera, so the shake adds to any tween that is also moving the camera.
        /// </summary>
        private GameObject m_shakeObject;
        /// <summary>
        /// Shake object position seen in the previous UpdateShake, used to turn its absolute
        /// position into a per-frame delta.
        /// </summary>
        private Vector3 m_lastShakePosition = Vector3.zero;

        public static CameraController Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Exposes the global Time.timeScale as an instance property so the tween library can drive
        /// it by name on this object, as ExecuteTask(Task) and the Time branch of ValueTo do.
        /// </summary>
        public float TimeScale
        {
            get
            {
                return Time.timeScale;
            }
            set
            {
                Time.timeScale = value;
            }
        }

        /// <summary>
        /// Registers the singleton, caches the post-effect component from the camera, applies the
        /// aspect scale once before the first LateUpdate, then schedules the optional start task.
        /// </summary>
        private void OnEnable()
        {
            m_instance = this;

            if (m_camera != null)
            {
                m_dof = m_camera.GetComponent<IOSPostEffects>();
            }

            UpdateWaypointsFolderScale();

            // Started after the other setup so that, after the delay, the task finds the singleton
            // and camera state already in place.
            StartCoroutine(ExecuteOnEnableTask());
        }

        private void OnDisable()
        {
            // The shake object is a separate scene object and is not destroyed together with this
            // component, so it is removed here; Shake creates a new one on demand.
            if (m_shakeObject != null)
            {
                Destroy(m_shakeObject.gameObject);
                m_shakeObject = null;
            }
        }

        /// <summary>
        /// Waits in scaled time, so a TimeScale of 0 delays the start task until time runs again.
        /// </summary>
        private IEnumerator ExecuteOnEnableTask()
        {
            if (m_onEnableTaskName == string.Empty)
            {
                yield break;
            }

            TgTween.Prepare(typeof(Camera), typeof(CameraController), typeof(IOSPostEffects));

            yield return new UnityEngine.WaitForSeconds(m_onEnableTaskDelay);

            ExecuteTask(m_onEnableTaskName);
        }

        /// <summary>
        /// The camera must be non-null; the cached post-effect component is replaced, or set to
        /// null if the new camera has none.
        /// </summary>
        public void SetCamera(Camera camera)
        {
            m_camera = camera;
            m_dof = m_camera.GetComponent<IOSPostEffects>();
        }

        //x, y, time
        public void Shake(float x, float y, float duration, float delay, iTween.EaseType easeType)
        {
            if (m_shakeObject == null)
            {
                m_shakeObject = new GameObject("Shake Object");
            }

            // Cancels the previous shake on the same object before its position is reset.
            iTween.Stop(m_shakeObject);
            m_shakeObject.transform.position = Vector3.zero;
            m_shakeObject.transform.rotation = Quaternion.identity;
            iTween.ShakePosition(m_shakeObject, iTween.Hash("x", x, "y", y, "z", 0, "time", duration, "delay", delay, "easetype", easeType));
        }

        /// <summary>
        /// Returns true when the dotted path resolves to a task or to a group below the root, using
        /// the same walk as ExecuteTask. For "a.b" with group "a" holding task "b" it returns true;
        /// once a segment is not a group, that segment alone decides the result and later segments
        /// are ignored.
        /// </summary>
        public bool Contains(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            var pathSplit = path.Split('.');

            var group = m_mainGroup;
            for (int i = 0; i < pathSplit.Length; ++i)
            {
                var groupInner = group.GetGroup(pathSplit[i]);
                if (groupInner == null)
                {
                    var task = group.GetTask(pathSplit[i]);

                    if (task == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                group = groupInner;
            }

            // Reached only when every segment named a group; for a non-empty path the group then
            // differs from the root, so this is true.
            return group != m_mainGroup;
        }

        /// <summary>
        /// Resolves a dotted path to one task and runs it. Each segment that names a child group
        /// descends into it, choosing randomly by weight when several groups share the name. The
        /// first segment that is not a group is looked up as a task name in the current group. If
        /// every segment is a group, any task below the last one is chosen by weight. The path must
        /// not be null; an unknown path does nothing.
        /// </summary>
        public void ExecuteTask(string path)
        {
            if (m_mainGroup.Weight == 0)
            {
                return;
            }

            if (m_debugLog)
            {
                Debug.Log("CameraTask: " + path);
            }

            var pathSplit = path.Split('.');

            Task task = null;
            var group = m_mainGroup;
            for (int i = 0; i < pathSplit.Length; ++i)
            {
                var groupInner = group.GetGroup(pathSplit[i]);
                if (groupInner == null)
                {
                    task = group.GetTask(pathSplit[i]);
                    break;
                }
                group = groupInner;
                // After the last segment has matched a group, pick a weighted task from it,
                // descending into random subgroups if it has no tasks of its own.
                if (i == pathSplit.Length - 1)
                {
                    task = group.GetTask();
                }
            }

            if (task != null)
            {
                if (m_debugLog)
                {
                    Debug.Log("CameraTaskName: " + task.Name);
                }

                ExecuteTask(task);
            }
        }

        /// <summary>
        /// The start waypoint and lookpoint only seed empty state, so consecutive tasks continue
        /// from where the previous one ended until Stop clears them.
        /// </summary>
        private void ExecuteTask(Task task)
        {
            if (m_currentWaypoint == null)
            {
                m_currentWaypoint = m_startWaypoint;
            }
            if (m_currentLookpoint == null)
            {
                m_currentLookpoint = m_startLookpoint;
            }

            // A slowed-down game clock is tweened back toward 1 whenever a new task starts.
            if (TimeScale < 0.9999f)
            {
                TgTween.ValueTo(this, "TimeScale", 1f, 0.5f, 0f, true);
            }

            // Stops any running task coroutine, including the delayed start task, so two tasks
            // never drive the camera at once.
            StopAllCoroutines();

            StartCoroutine(task.ExecuteCoroutine(this));
        }

        /// <summary>
        /// Stops the running task and every camera tween and clears the current points, so the next
        /// task starts again from the start waypoint and lookpoint.
        /// </summary>
        public void Stop()
        {
            if (gameObject != null)
            {
                StopAllCoroutines();
            }
            if (m_camera != null)
            {
                TgTween.StopAll(m_camera.transform);
            }

            m_currentLookpoint = null;
            m_currentWaypoint = null;
        }

        /// <summary>
        /// Runs after other updates so the aim, focus and shake applied here are the last changes
        /// made to the camera in each frame.
        /// </summary>
        private void LateUpdate()
        {
            if (m_dof != null)
            {
                // While a LookAt tween runs, the current lookpoint is null, so the focus target is
                // cleared until the tween completes.
                m_dof.focusTransform = (m_currentLookpoint != null) ? m_currentLookpoint.transform : null;
            }

            UpdateWaypointsFolderScale();

            if (m_camera != null && m_currentLookpoint != null)
            {
                // Keeps aiming at the finished lookpoint every frame, so the camera stays on
                // target while MoveTo actions move it.
                m_camera.transform.rotation = Quaternion.LookRotation(m_currentLookpoint.WorldPos - m_camera.transform.position);
            }

            UpdateShake();
        }

        /// <summary>
        /// Applies the shake object's frame-to-frame movement along the camera's own right and up
        /// axes. For example, if the shake object moves from (0.2, 0.1) to (0.5, -0.1), the camera
        /// moves 0.3 to its right and 0.2 down.
        /// </summary>
        private void UpdateShake()
        {
            if (m_shakeObject == null)
            {
                return;
            }

            var deltaShakePosition = m_shakeObject.transform.position - m_lastShakePosition;
            m_lastShakePosition = m_shakeObject.transform.position;

            if (m_camera != null)
            {
                // Local axes are used so that horizontal and vertical shake stay relative to the
                // view direction wherever the camera points.
                m_camera.transform.Translate(Vector3.right * deltaShakePosition.x, Space.Self);
                m_camera.transform.Translate(Vector3.up * deltaShakePosition.y, Space.Self);
            }
        }

        /// <summary>
        /// Enlarges the waypoint folder on screens taller than the reference ratio. With a
        /// reference of 960/640 = 1.5, a 1080x2340 screen gives 2.1667, a ratio of 1.444, so the
        /// scale is 1.444 at correction 1 and 1.222 at correction 0.5. Screens as tall or less tall
        /// than the reference keep scale 1.
        /// </summary>
        private void UpdateWaypointsFolderScale()
        {
            if (m_waypointsFolder == null)
            {
                return;
            }

            var expectedAspect = m_expectedHeight / m_expectedWidth;
            var realAspect = (float)Screen.height / (float)Screen.width;

            // Reset first because the method runs every frame and the scale is multiplied below.
            m_waypointsFolder.transform.localScale = Vector3.one;
            if (realAspect > expectedAspect)
            {
                m_waypointsFolder.transform.localScale *= 1f + (((realAspect / expectedAspect) - 1f) * m_aspectCorrection);
            }
        }

        /// <summary>
        /// Common contract for task actions: Run starts the action, IsDone reports whether it has
        /// finished, EndType tells the task coroutine how long to wait, and IsValid is checked only
        /// by Validate.
        /// </summary>
        private interface IAction
        {
            ActionEndType EndType
            {
                get;
            }
            bool IsDone
            {
                get;
            }
            bool IsValid
            {
                get;
            }
            void Run(CameraController cameraController);
        }

        [Serializable]
        private class MoveTo : IAction
        {
            [SerializeField]
            private CameraWaypoint m_waypoint;
            [SerializeField]
            private AnimationCurve m_easyType = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            [SerializeField]
            private float m_time = 1f;
            [SerializeField]
            private bool m_ignoreTimeScale = true;
            [SerializeField]
            private ActionEndType m_endType = ActionEndType.WaitDone;

            /// <summary>
            /// Runtime flag that is reset on Run and set by the tween's completion callback; it is
            /// not serialized.
            /// </summary>
            private bool m_done = false;

            public ActionEndType EndType
            {
                get
                {
                    return m_endType;
                }
            }

            public bool IsDone
            {
                get
                {
                    return m_done;
                }
            }

            public bool IsValid
            {
                get
                {
                    return m_waypoint != null && m_easyType != null;
                }
            }

            /// <summary>
            /// Needs the controller's current waypoint to be set, which ExecuteTask(Task) ensures
            /// from the start waypoint. A missing waypoint or camera is logged and marks the action
            /// done at once, so waiting tasks do not hang.
            /// </summary>
            public void Run(CameraController cameraController)
            {
                m_done = false;

                if (m_waypoint == null || m_waypoint.gameObject == null || cameraController.m_camera == null || cameraController.m_camera.gameObject == null)
                {
                    Debug.LogWarning("Waitpoint is null");
                    m_done = true;
                    return;
                }

                var linkedNodeLink = cameraController.m_currentWaypoint.GetLinkedNode(m_waypoint);

                if (linkedNodeLink != null)
                {
                    TgTween.MoveTo(cameraController.m_camera.transform, m_waypoint.transform.position, m_time, -Time.deltaTime, m_ignoreTimeScale, Space.World,
                        m_easyType, linkedNodeLink.MoveForwardCurve, linkedNodeLink.MoveUpCurve, onComplete: () =>
                        {
                            cameraController.m_currentWaypoint = m_waypoint;
                            m_done = true;
                        });
                }
                else
                {
                    // With no link, flat zero curves are passed for the forward and up curves, and
                    // the current waypoint is left unchanged.
                    TgTween.MoveTo(cameraController.m_camera.transform, m_waypoint.transform.position, m_time, 0f, m_ignoreTimeScale, Space.World,
                        easeTypeCurve: m_easyType, moveForwardCurve: new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)), moveUpCurve: new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)), onComplete: () =>
                        {
                            m_done = true;
                        });
                }
            }

            /// <summary>
            /// The curve is rebuilt from its keys so the copy can be edited without changing the
            /// source; the waypoint reference is shared, and the runtime done flag is not copied.
            /// </summary>
            public static MoveTo GetCopy(MoveTo other)
            {
                if (other == null)
                {
                    return null;
                }

                var copy = new MoveTo();
                copy.m_waypoint = other.m_waypoint;
                copy.m_easyType = new AnimationCurve(other.m_easyType.keys);
                copy.m_time = other.m_time;
                copy.m_ignoreTimeScale = other.m_ignoreTimeScale;
                copy.m_endType = other.m_endType;

                return copy;
            }
        }

        [Serializable]
        private class LookAt : IAction
        {
            [SerializeField]
            private CameraLookpoint m_lookpoint;
            [SerializeField]
            private float m_time;
            [SerializeField]
            private AnimationCurve m_easyType = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            [SerializeField]
            private bool m_ignoreTimeScale = true;
            [SerializeField]
            private ActionEndType m_endType;

            private bool m_done = false;

            public ActionEndType EndType
            {
                get
                {
                    return m_endType;
                }
            }

            public bool IsDone
            {
                get
                {
                    return m_done;
                }
            }

            public bool IsValid
            {
                get
                {
                    return m_lookpoint != null && m_easyType != null;
                }
            }

            /// <summary>
            /// The current lookpoint is cleared while the tween runs so LateUpdate does not
            /// overwrite the tweened rotation; the completion callback restores it to the new
            /// target.
            /// </summary>
            public void Run(CameraController cameraController)
            {
                m_done = false;
                if (m_lookpoint == null)
                {
                    Debug.LogWarning("Lookpoint is null");
                    m_done = true;
                    return;
                }

                cameraController.m_currentLookpoint = null;

                TgTween.LookAt(cameraController.m_camera.transform, m_lookpoint.transform.position, m_time, 0f, m_ignoreTimeScale, m_easyType, onComplete: () =>
                    {
                        m_done = true;
                        cameraController.m_currentLookpoint = m_lookpoint;
                    });

                cameraController.m_currentLookpoint = null;
            }

            /// <summary>
            /// Copies the settings and rebuilds the curve from its keys; the lookpoint reference is
            /// shared.
            /// </summary>
            public static LookAt GetCopy(LookAt other)
            {
                if (other == null)
                {
                    return null;
                }

                var copy = new LookAt();
                copy.m_lookpoint = other.m_lookpoint;
                copy.m_easyType = new AnimationCurve(other.m_easyType.keys);
                copy.m_time = other.m_time;
                copy.m_ignoreTimeScale = other.m_ignoreTimeScale;
                copy.m_endType = other.m_endType;

                return copy;
            }
        }

        [Serializable]
        private class ValueTo : IAction
        {
            [SerializeField]
            private Component m_component;
            /// <summary>
            /// Must name a property of the chosen target; the default suits the camera target.
            /// </summary>
            [SerializeField]
            private string m_propertyName = "fieldOfView";
            [SerializeField]
            private float m_value = 1f;
            [SerializeField]
            private AnimationCurve m_easyType = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            [SerializeField]
            private float m_time = 1f;
            [SerializeField]
            private bool m_ignoreTimeScale = true;
            [SerializeField]
            private ActionEndType m_endType;

            private bool m_done = false;

            public ActionEndType EndType
            {
                get
                {
                    return m_endType;
                }
            }

            public bool IsDone
            {
                get
                {
                    return m_done;
                }
            }

            public bool IsValid
            {
                get
                {
                    return !string.IsNullOrEmpty(m_propertyName) && m_easyType != null;
                }
            }

            /// <summary>
            /// Only the three enum values are handled; any other value leaves the done flag false,
            /// so a WaitDone end would wait indefinitely.
            /// </summary>
            public void Run(CameraController cameraController)
            {
                m_done = false;
                if (m_component == Component.Camera)
                {
                    TgTween.ValueTo(cameraController.m_camera, m_propertyName, m_value, m_time, 0f, m_ignoreTimeScale, m_easyType, onComplete: () =>
                        {
                            m_done = true;
                        });
                }
                else if (m_component == Component.Dof)
                {
                    TgTween.ValueTo(cameraController.m_dof, m_propertyName, m_value, m_time, 0f, m_ignoreTimeScale, m_easyType, onComplete: () =>
                        {
                            m_done = true;
                        });
                }
                else if (m_component == Component.Time)
                {
                    // Combat text is hidden while the game clock is being tweened and shown again
                    // when the tween completes.
                    TgTween.ValueTo(cameraController, m_propertyName, m_value, m_time, 0f, m_ignoreTimeScale, m_easyType, onStart: () =>
                        {
                            CombatText.GlobalVisible = false;
                        }, 
                        onComplete: () =>
                        {
                            CombatText.GlobalVisible = true;
                            m_done = true;
                        });
                }
            }

            /// <summary>
            /// Copies the settings and rebuilds the curve from its keys; the runtime done flag
            /// starts false in the copy.
            /// </summary>
            public static ValueTo GetCopy(ValueTo other)
            {
                if (other == null)
                {
                    return null;
                }

                var copy = new ValueTo();
                copy.m_propertyName = other.m_propertyName;
                copy.m_value = other.m_value;
                copy.m_component = other.m_component;
                copy.m_easyType = new AnimationCurve(other.m_easyType.keys);
                copy.m_time = other.m_time;
                copy.m_ignoreTimeScale = other.m_ignoreTimeScale;
                copy.m_endType = other.m_endType;

                return copy;
            }

            /// <summary>
            /// Chooses the tween target in Run.
            /// </summary>
            private enum Component
            {
                Camera,
                Dof,
                Time
            }
        }

        [Serializable]
        private class WaitForSeconds : IAction
        {
            [SerializeField]
            private float m_time;
            [SerializeField]
            private bool m_ignoreTimeScale = true;
            [SerializeField]
            private ActionEndType m_endType = ActionEndType.WaitDone;

            private float? m_startTime;

            public ActionEndType EndType
            {
                get
                {
                    return m_endType;
                }
            }

            /// <summary>
            /// False until Run has recorded a start time. For example, with m_time 2 and a start at
            /// 10.0, it turns true once the clock reaches 12.0; a time of 0 is done on the first
            /// check.
            /// </summary>
            public bool IsDone
            {
                get
                {
                    return m_startTime.HasValue && m_startTime.Value + m_time <= GetUnityTime();
                }
            }

            public bool IsValid
            {
                get
                {
                    return m_time >= 0f;
                }
            }

            public void Run(CameraController cameraController)
            {
                m_startTime = GetUnityTime();
            }

            private float GetUnityTime()
            {
                return (m_ignoreTimeScale == false) ? Time.time : Time.realtimeSinceStartup;
            }

            public static WaitForSeconds GetCopy(WaitForSeconds other)
            {
                if (other == null)
                {
                    return null;
                }

                var copy = new WaitForSeconds();
                copy.m_time = other.m_time;
                copy.m_ignoreTimeScale = other.m_ignoreTimeScale;
                copy.m_endType = other.m_endType;

                return copy;
            }
        }

        /// <summary>
        /// Decides how a task coroutine proceeds after starting an action: GoNext continues at
        /// once, WaitDone waits for this action, WaitAllDone waits for every action already started
        /// in this run. Values are stored as integers in serialized data, so renumbering would
        /// change the meaning of saved tasks.
        /// </summary>
        private enum ActionEndType
        {
            GoNext = 0,
            WaitDone = 10,
            WaitAllDone = 20
        }

        /// <summary>
        /// Kinds of action in a task's ordered list; stored as integers in serialized data, so
        /// renumbering would remap saved tasks.
        /// </summary>
        private enum ActionType
        {
            MoveTo = 10,
            LookAt = 20,
            ValueTo = 25,
            WaitForSeconds = 30,
        }

        [Serializable]
        private class Task
        {
            [SerializeField]
            private bool m_editorFoldout;
            [SerializeField]
            private string m_name = string.Empty;
            [SerializeField]
            private int m_weight = 1;
            [SerializeField]
            private List<MoveTo> m_moveTo = new List<MoveTo>();
            [SerializeField]
            private List<LookAt> m_lookAt = new List<LookAt>();
            [SerializeField]
            private List<ValueTo> m_valueTo = new List<ValueTo>();
            [SerializeField]
            private List<WaitForSeconds> m_waitForSeconds = new List<WaitForSeconds>();

            [SerializeField]
            private List<ActionType> m_actionTypes = new List<ActionType>();
            /// <summary>
            /// Index into the matching per-type list for each entry of m_actionTypes; read by
            /// Validate, while ExecuteCoroutine uses its own running counters instead.
            /// </summary>
            [SerializeField]
            private List<int> m_actionIndices = new List<int>();

            public Task(string name)
            {
                m_name = (name != null) ? name : string.Empty;
            }

            public string Name
            {
                get
                {
                    return m_name;
                }
            }

            public int Weight
            {
                get
                {
                    return m_weight;
                }
            }

            public bool Executing
            {
                get;
                private set;
            }

            /// <summary>
            /// Runs the actions in list order. Each type has its own running counter, so the n-th
            /// entry of a type uses element n of that type's list; for types [MoveTo, LookAt,
            /// MoveTo] it runs m_moveTo[0], m_lookAt[0] and then m_moveTo[1]. Each action is
            /// started, then waited on according to its end type.
            /// </summary>
            public IEnumerator ExecuteCoroutine(CameraController cameraController)
            {
                // Counters per type, in the order MoveTo, LookAt, WaitForSeconds, ValueTo,
                // starting at -1 so the first pre-increment yields index 0.
                var indices = new int[4] {-1, -1, -1, -1};
                
                Executing = true;

                for (int i = 0; i < m_actionTypes.Count; ++i)
                {
                    var actionType = m_actionTypes[i];
                    IAction action = null;

                    switch (actionType)
                    {
                        case ActionType.MoveTo:
                            action = GetAction(actionType, ++indices[0]);
                            break;
                        case ActionType.LookAt:
                            action = GetAction(actionType, ++indices[1]);
                            break;
                        case ActionType.WaitForSeconds:
                            action = GetAction(actionType, ++indices[2]);
                            break;
                        case ActionType.ValueTo:
                            action = GetAction(actionType, ++indices[3]);
                            break;
                        default:
                            Debug.LogError(string.Format("Case for {0} not implemented", actionType));
                            continue;
                    }

                    action.Run(cameraController);
                    if (action.EndType == ActionEndType.WaitDone)
                    {
                        while (action.IsDone == false)
                        {
                            yield return null;
                        }
                    }
                    else if (action.EndType == ActionEndType.WaitAllDone)
                    {
                        // Polls every action started so far in this run, in all four lists, once
                        // per frame. It yields at least one frame even when all of them are
                        // already done.
                        var allDone = true;
                        do
                        {
                            allDone = true;
                            for (int j = 0; j <= indices[0]; ++j)
                            {
                                allDone &= GetAction(ActionType.MoveTo, j).IsDone;
                            }
                            for (int j = 0; j <= indices[1]; ++j)
                            {
                                allDone &= GetAction(ActionType.LookAt, j).IsDone;
                            }
                            for (int j = 0; j <= indices[2]; ++j)
                            {
                                allDone &= GetAction(ActionType.WaitForSeconds, j).IsDone;
                            }
                            for (int j = 0; j <= indices[3]; ++j)
                            {
                                allDone &= GetAction(ActionType.ValueTo, j).IsDone;
                            }
                            yield return null;
                        }
                        while (allDone == false);
                    }
                }

                Executing = false;
            }

            public void SetFoldout(bool foldout)
            {
                m_editorFoldout = foldout;
            }

            /// <summary>
            /// Counts invalid actions and logs each with its dotted owner path, resolving entries
            /// through m_actionIndices; m_actionIndices needs at least as many entries as
            /// m_actionTypes.
            /// </summary>
            public int Validate(string ownerName)
            {
                var result = 0;
                for (int i = 0; i < m_actionTypes.Count; ++i)
                {
                    var action = GetAction(m_actionTypes[i], m_actionIndices[i]);
                    if (action.IsValid == false)
                    {
                        ++result;
                        Debug.LogWarning(string.Format("Task '{0}' has invalid action of type {1}", ownerName + '.' + m_name, action.GetType()));
                    }
                }
                return result;
            }

            /// <summary>
            /// Maps an action type and index to the stored action; the index must be within the
            /// matching list.
            /// </summary>
            private IAction GetAction(ActionType actionType, int index)
            {
                switch (actionType)
                {
                    case ActionType.MoveTo:
                        return m_moveTo[index];
                    case ActionType.LookAt:
                        return m_lookAt[index];
                    case ActionType.ValueTo:
                        return m_valueTo[index];
                    case ActionType.WaitForSeconds:
                        return m_waitForSeconds[index];
                    default:
                        Debug.LogError(string.Format("Case for {0} not implemented", actionType));
                        return null;
                }
            }

            /// <summary>
            /// Deep copy: each action is copied through its own GetCopy, and the order and index
            /// lists are copied entry by entry.
            /// </summary>
            public static Task GetCopy(Task other)
            {
                if (other == null)
                {
                    return null;
                }

                var copy = new Task(other.Name);
                copy.m_weight = other.m_weight;
                copy.m_editorFoldout = other.m_editorFoldout;
                foreach (var action in other.m_moveTo)
                {
                    copy.m_moveTo.Add(MoveTo.GetCopy(action));
                }
                foreach (var action in other.m_lookAt)
                {
                    copy.m_lookAt.Add(LookAt.GetCopy(action));
                }
                foreach (var action in other.m_valueTo)
                {
                    copy.m_valueTo.Add(ValueTo.GetCopy(action));
                }
                foreach (var action in other.m_waitForSeconds)
                {
                    copy.m_waitForSeconds.Add(WaitForSeconds.GetCopy(action));
                }
                foreach (var actionType in other.m_actionTypes)
                {
                    copy.m_actionTypes.Add(actionType);
                }
                foreach (var actionIndex in other.m_actionIndices)
                {
                    copy.m_actionIndices.Add(actionIndex);
                }
                return copy;
            }
        }

        [Serializable]
        private class TaskGroup
        {
            [SerializeField]
            private bool m_editorFoldout;
            [SerializeField]
            private string m_name = string.Empty;
            [SerializeField]
            private int m_weight = 1;
            [SerializeField]
            private List<TaskGroup> m_groups = new List<TaskGroup>();
            [SerializeField]
            private List<Task> m_tasks = new List<Task>();
            /// <summary>
            /// Reusable scratch buffers for name matches. They are not serialized, so they may be
            /// null after deserialization and are recreated on demand.
            /// </summary>
            private List<TaskGroup> localVar_groups = new List<TaskGroup>();
            private List<Task> localVar_tasks = new List<Task>();

            public TaskGroup(string name)
            {
                m_name = (name != null) ? name : string.Empty;
            }

            public string Name
            {
                get
                {
                    return m_name;
                }
            }

            public int Weight
            {
                get
                {
                    return m_weight;
                }
            }

            /// <summary>
            /// Returns one child group with the given name, chosen by weight when several share it,
            /// or null when none matches or all matches have weight 0.
            /// </summary>
            public TaskGroup GetGroup(string name)
            {
                if (localVar_groups == null)
                {
                    localVar_groups = new List<TaskGroup>();
                }
                else
                {
                    localVar_groups.Clear();
                }

                foreach (var group in m_groups)
                {
                    if (group.Name == name)
                    {
                        localVar_groups.Add(group);
                    }
                }

                if (localVar_groups.Count == 0)
                {
                    return null;
                }

                return GetRandomGroup(localVar_groups);
            }

            /// <summary>
            /// Prefers this group's own tasks; only when it has none does it pick a weighted child
            /// group and recurse, so a task at any depth can be returned, or null if the branch has
            /// no selectable task.
            /// </summary>
            public Task GetTask()
            {
                if (m_tasks.Count == 0)
                {
                    if (m_groups.Count == 0)
                    {
                        return null;
                    }
                    
                    var group = GetRandomGroup(m_groups);
                    return (group != null) ? group.GetTask() : null;
                }
                return GetRandomTask(m_tasks);
            }

            /// <summary>
            /// Returns one task with the given name, chosen by weight among duplicates, or null
            /// when none match or all have weight 0.
            /// </summary>
            public Task GetTask(string name)
            {
                if (localVar_tasks == null)
                {
                    localVar_tasks = new List<Task>();
                }
                else
                {
                    localVar_tasks.Clear();
                }

                foreach (var task in m_tasks)
                {
                    if (task.Name == name)
                    {
                        localVar_tasks.Add(task);
                    }
                }

                if (localVar_tasks.Count == 0)
                {
                    return null;
                }

                return GetRandomTask(localVar_tasks);
            }

            /// <summary>
            /// Sets the editor fold-out state of this group and every task and group below it.
            /// </summary>
            public void SetFoldoutRecurcive(bool foldout)
            {
                m_editorFoldout = foldout;

                foreach (var task in m_tasks)
                {
                    task.SetFoldout(foldout);
                }
                foreach (var group in m_groups)
                {
                    group.SetFoldoutRecurcive(foldout);
                }
            }

            /// <summary>
            /// Sums invalid-action counts over the whole subtree, extending the dotted owner name
            /// with this group's name at each level.
            /// </summary>
            public int Validate(string ownerName)
            {
                var result = 0;
                foreach (var task in m_tasks)
                {
                    result += task.Validate(ownerName + '.' + m_name);
                }
                foreach (var group in m_groups)
                {
                    result += group.Validate(ownerName + '.' + m_name);
                }
                return result;
            }

            /// <summary>
            /// Weighted pick that skips zero-weight tasks. The random draw covers 0 through the
            /// total weight inclusive; with weights 1 and 2 the draw is 0 to 3, so 0 and 1 select
            /// the first task and 2 and 3 the second.
            /// </summary>
            private Task GetRandomTask(List<Task> tasks)
            {
                var totalWeight = 0;
                foreach (var task in tasks)
                {
                    totalWeight += task.Weight;
                }
                if (totalWeight == 0)
                {
                    return null;
                }

                var randomWeight = UnityEngine.Random.Range(0, totalWeight + 1);

                var summand = 0;
                for (int i = 0; i < tasks.Count; ++i)
                {
                    if (tasks[i].Weight == 0)
                    {
                        continue;
                    }

                    summand += tasks[i].Weight;
                    if (summand >= randomWeight)
                    {
                        return tasks[i];
                    }
                }

                Debug.LogWarning("Unexpected code path");
                return null;
            }

            /// <summary>
            /// Same weighted pick as GetRandomTask, applied to groups and reading their weight
            /// field directly.
            /// </summary>
            private TaskGroup GetRandomGroup(List<TaskGroup> groups)
            {
                var totalWeight = 0;
                foreach (var taskGroup in groups)
                {
                    totalWeight += taskGroup.m_weight;
                }
                if (totalWeight == 0)
                {
                    return null;
                }

                var randomWeight = UnityEngine.Random.Range(0, totalWeight + 1);

                var summand = 0;
                for (int i = 0; i < groups.Count; ++i)
                {
                    if (groups[i].m_weight == 0)
                    {
                        continue;
                    }

                    summand += groups[i].m_weight;
                    if (summand >= randomWeight)
                    {
                        return groups[i];
                    }
                }

                Debug.LogWarning("Unexpected code path");
                return null;
            }

            /// <summary>
            /// Recursively copies the name, weight, tasks and child groups; other must not be null.
            /// </summary>
            public static TaskGroup GetCopy(TaskGroup other)
            {
                var copy = new TaskGroup(other.Name);
                copy.m_weight = other.m_weight;
                foreach (var task in other.m_tasks)
                {
                    copy.m_tasks.Add(Task.GetCopy(task));
                }
                foreach (var group in other.m_groups)
                {
                    copy.m_groups.Add(GetCopy(group));
                }
                return copy;
            }
        }
    }
}
