/*
 * Moves the camera's center object along a spline of world points one segment at a time, and
 * tweens zoom alongside. MoveAlongPath must be called first: it turns off the metagame spring,
 * locks the camera, shifts the path so the given screen point follows it, and splits it into
 * evenly spaced keys. PathNextSegment advances the key index. PlayCurrentSegment sets the timing
 * that Update reads and starts the zoom tweens. Update then places the center on the path each
 * frame until the finish time passes.
 */
using System;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof (EoCamera))]
public class EoCameraAutoBuilding : MonoBehaviour
{
    public enum PathType
    {
        AutoBuilding,
        MainQuest,
    }

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(EoCameraAutoBuilding));

    private EoCamera _eoCamera;
    /// <summary>
    /// Reread from EoCamera on each access.
    /// </summary>
    private GameObject _eoCameraCenter { get { return _eoCamera.GetCenterObject(); } }

    private Vector3[] _path;
    /// <summary>
    /// Normalized positions of the path keys, from 0 to 1.
    /// </summary>
    private float[] _pathSegments;
    private int _pathCurrSegment;
    private float _pathFinishTime;
    private float _pathDuration;
    private PathType _pathType;

    public void MoveAlongPath(PathType type, Vector3[] path, Vector3 centerPos)
    {
        var metagameSpring = GetComponent<EoCameraMetagameSpring>();
        if (metagameSpring != null)
            metagameSpring.enabled = false;

        _eoCamera.isLocked = true;
        for (int i = 0; i < path.Length; i++)
            path[i] = (path[i] + _eoCameraCenter.transform.position - _eoCamera.GetWorldPosAtScreenPos(centerPos));

        _path = path;
        _pathType = type;
        _pathSegments = new float[_path.Length];
        for (int i = 0; i < _pathSegments.Length; i++)
            _pathSegments[i] = 1.0f / (_pathSegments.Length - 1) * i;

        _pathCurrSegment = 0;
    }

    /// <summary>
    /// Stops at the start key of the last segment, since PlayCurrentSegment and Update read
    /// index plus one.
    /// </summary>
    public void PathNextSegment()
    {
        if (_pathCurrSegment < _pathSegments.Length - 2)
            _pathCurrSegment++;
    }

    public void PlayCurrentSegment(float duration)
    {
        _pathFinishTime = Time.time + duration;
        _pathDuration = duration;
        switch (_pathType)
        {
            case PathType.AutoBuilding:
            {
                float fromValue = _pathSegments[_pathCurrSegment];
                float toValue = _pathSegments[_pathCurrSegment + 1];
                // The spline distance between the segment's ends decides how far out the camera
                // zooms mid-move.
                float distance = (iTween.PointOnPath(_path, fromValue) - iTween.PointOnPath(_path, toValue)).magnitude;  

                float zoomCloseIn = GameParamStorage.mgEffectsParam.autoBuildCloseInZoom;
                // Lerp clamps, so any distance at or beyond autoBuildDistForMaxZoom reaches max
                // zoom; half that distance lands midway.
                float zoomAt = Mathf.Lerp(zoomCloseIn, GameParamStorage.mgEffectsParam.autoBuildMaxZoom, distance / GameParamStorage.mgEffectsParam.autoBuildDistForMaxZoom);

                iTween.ValueTo(
                    gameObject, iTween.Hash(
                        "from", _eoCamera.CurrZoom, "to", zoomAt,
                        "time", duration / 2.0f,
                        "easetype", iTween.EaseType.easeInOutSine,
                        "onupdate", new Action<object>(v =>
                                         {
                                             _eoCamera.CurrZoom = (float) v;
                                         })
                        )
                );

                // Starts once the first tween ends and brings zoom back to close-in by the end of
                // the segment.
                iTween.ValueTo(
                    gameObject, iTween.Hash(
                        "from", zoomAt, "to", zoomCloseIn,
                        "delay", duration / 2.0f,
                        "time", duration / 2.0f,
                        "easetype", iTween.EaseType.easeInOutSine,
                        "onupdate", new Action<object>(v =>
                                                       {
                                                           _eoCamera.CurrZoom = (float) v;
                                                       })
                        )
                );
                break;
            }
            case PathType.MainQuest:
            {
                // MainQuest skips the zoom-out and eases straight to close-in zoom over the whole
                // duration.
                iTween.ValueTo(
                    gameObject, iTween.Hash(
                        "from", _eoCamera.CurrZoom, "to", GameParamStorage.mgEffectsParam.autoBuildCloseInZoom,
                        "time", duration,
                        "easetype", iTween.EaseType.easeOutSine,
                        "onupdate", new Action<object>(v =>
                                                       {
                                                           _eoCamera.CurrZoom = (float) v;
                                                       })
                        )
                );
                break;
            }
        }
    }

    void Update()
    {
        if (_path != null && _pathFinishTime >= Time.time)
        {
            float fromValue = _pathSegments[_pathCurrSegment];
            float toValue = _pathSegments[_pathCurrSegment + 1];
            // Runs from 0 at the start of the segment to 1 at its finish.
            float progress = 1.0f - (_pathFinishTime - Time.time)/_pathDuration;

            // p - sin(2πp)/(2π) gives zero speed at both ends: p = 0.25 yields about 0.091, and p
            // = 0.5 yields 0.5.
            float fixedProgress = Mathf.Lerp(fromValue, toValue,
                progress - Mathf.Sin(progress * 2 * Mathf.PI)/(2*Mathf.PI));

            // Progress across the whole path is scaled by 100 for this call.
            iTween.PutOnPathLocal(_eoCameraCenter, _path, fixedProgress * 100);
        }
    }

    void OnDisable()
    {
        // Stops every iTween on this object, including the zoom tweens, so they stop writing
        // CurrZoom.
        iTween.Stop(gameObject);
        Debug.LogError("Anim stopped");
    }

    void Awake()
    {
        // Disabling the component stops Update from running.
        _eoCamera = GetComponent<EoCamera>();
        if (_eoCamera == null)
        {
            _log.Error("EoCamera component not found");
            enabled = false;
        }
    }
}
