/*
 * Keeps the building-mode camera over the playable grid. Each frame it projects an inner screen
 * rectangle onto the ground plane. If no occupied grid cell lies inside that quad, it springs the
 * camera center toward the nearest available or near-world grid position and slows dragging. The
 * rectangle shrinks as zoom grows and is rebuilt only when screen size or zoom changes. Its
 * corners are static fields, shared across instances and read by RaycastData. Awake attaches a
 * disabled SpringPosition to the center object, and Update turns it off outside building mode or
 * when the user drags while the view is valid.
 */
using System.Linq;
using UnityEngine;

public class EoCameraMetagameSpring : MonoBehaviour
{
    private Camera _camera;
    private EoCamera _eoCamera;
    private SpringPosition _spring;

    /// <summary>
    /// Set in Update and read by the RaycastData constructor.
    /// </summary>
    private static Vector3 _scrTopRight;
    private static Vector3 _scrTopLeft;
    private static Vector3 _scrBottomLeft;
    private static Vector3 _scrBottomRight;
    private static Vector3 _scrCenter;
    private static float _lastPixelWidth;
    private static float _lastPixelHeight;
    private float _lastZoom;

    private class RaycastData
    {
        /// <summary>
        /// The y = 0 ground plane; a ray that misses it yields the zero vector.
        /// </summary>
        private static Plane _plane = new Plane(Vector3.down, Vector3.zero);

        private Vector3 _topLeft;
        private Vector3 _topRight;
        private Vector3 _bottomLeft;
        private Vector3 _bottomRight;
        private Vector3 _center;

        public Vector3 topLeft { get { return _topLeft; } }
        public Vector3 topRight { get { return _topRight; } }
        public Vector3 bottomLeft { get { return _bottomLeft; } }
        public Vector3 bottomRight { get { return _bottomRight; } }
        public Vector3 center { get { return _center; } }

        /// <summary>
        /// The edges run around the quad from top-left to top-right, bottom-right and bottom-left,
        /// so the cross products used for inside tests all share one sign convention.
        /// </summary>
        public Vector3 tVec { get { return _topRight - _topLeft; } }
        public Vector3 rVec { get { return _bottomRight - _topRight; } }
        public Vector3 bVec { get { return _bottomLeft - _bottomRight; } }
        public Vector3 lVec { get { return _topLeft - _bottomLeft; } }

        public RaycastData(Camera cam)
        {
            _topLeft = _getWorldPos(cam, _scrTopLeft);
            _topRight = _getWorldPos(cam, _scrTopRight);
            _bottomRight = _getWorldPos(cam, _scrBottomRight);
            _bottomLeft = _getWorldPos(cam, _scrBottomLeft);
            _center = _getWorldPos(cam, _scrCenter);
        }

        /// <summary>
        /// Finds the smallest positive c1 at which center + c1 * vectorToClosest crosses an edge,
        /// so c1 is the fraction of the way to the target where the view border lies. param = 1 -
        /// c1, clamped: c1 = 0.4 gives param 0.6 and a move of 0.96 of the vector. If no edge is
        /// hit, or the target lies inside the quad (c1 ≥ 1), param is 0 and there is no move.
        /// </summary>
        public Vector3 getAdjustVector(Vector3 centerPos, Vector3 vectorToClosest, out float param)
        {
            float minC1 = float.MaxValue;
            float c1;

            _getVectorsIntersected(centerPos, vectorToClosest, topLeft, tVec, out c1);
            if (c1 > 0.0f && c1 < minC1)
                minC1 = c1;
            _getVectorsIntersected(centerPos, vectorToClosest, topRight, rVec, out c1);
            if (c1 > 0.0f && c1 < minC1)
                minC1 = c1;
            _getVectorsIntersected(centerPos, vectorToClosest, bottomRight, bVec, out c1);
            if (c1 > 0.0f && c1 < minC1)
                minC1 = c1;
            _getVectorsIntersected(centerPos, vectorToClosest, bottomLeft, lVec, out c1);
            if (c1 > 0.0f && c1 < minC1)
                minC1 = c1;

            if (minC1 < 0.0f)
                minC1 = 0.0f;
            param = 1.0f - minC1;
            param = Mathf.Clamp01(param);
            // Scales by 1.6, so param 0.6 moves 0.96 of the way to the target.
            return param * 1.6f * vectorToClosest;
        }

        /// <summary>
        /// Solves p1 + c1·v1 = p2 + c2·v2 in the XZ plane with 2D cross products; parallel lines
        /// give MaxValue, which the caller's minimum search rejects.
        /// </summary>
        private void _getVectorsIntersected(Vector3 p1, Vector3 v1, Vector3 p2, Vector3 v2, out float c1)
        {
            float z = _cross(v1, v2);
            if (z == 0.0f)
            {
                c1 = float.MaxValue;
            }
            else
            {
                c1 = _cross(p2-p1, v2)/z;
            }
        }

        private Vector3 _getWorldPos(Camera cam, Vector3 scrPos)
        {
            var ray = cam.ScreenPointToRay(scrPos);
            float enter;
            if (_plane.Raycast(ray, out enter))
                return ray.GetPoint(enter);
            return default(Vector3);
        }
    }

    /// <summary>
    /// A 2D cross product in XZ that ignores y; its sign tells which side of v2 v1 lies on.
    /// </summary>
    private static float _cross(Vector3 v1, Vector3 v2)
    {
        return v1.x * v2.z - v1.z * v2.x;
    }

    /// <summary>
    /// Takes the grid bounding box of the four corners and returns true once any occupied cell lies
    /// strictly inside every edge. A cell exactly on an edge gives 0 and does not count. The end
    /// bounds are exclusive, so an empty box returns false.
    /// </summary>
    private bool _isValid(RaycastData raycastData)
    {
        var bottomLeftGPos = WorldGridMono.GridManagerMono.WorldPosToGridPos(raycastData.bottomLeft);
        var bottomRightGPos = WorldGridMono.GridManagerMono.WorldPosToGridPos(raycastData.bottomRight);
        var topLeftGPos = WorldGridMono.GridManagerMono.WorldPosToGridPos(raycastData.topLeft);
        var topRightGpos = WorldGridMono.GridManagerMono.WorldPosToGridPos(raycastData.topRight);

        int startX = Mathf.Min(Mathf.Min(Mathf.Min(bottomLeftGPos.X, topRightGpos.X), bottomRightGPos.X), topLeftGPos.X);
        int endX = Mathf.Max(Mathf.Max(Mathf.Max(bottomLeftGPos.X, topRightGpos.X), bottomRightGPos.X), topLeftGPos.X);
        int startY = Mathf.Min(Mathf.Min(Mathf.Min(bottomLeftGPos.Y, topRightGpos.Y), bottomRightGPos.Y), topLeftGPos.Y);
        int endY = Mathf.Max(Mathf.Max(Mathf.Max(bottomLeftGPos.Y, topRightGpos.Y), bottomRightGPos.Y), topLeftGPos.Y);
        for (int x = startX; x < endX; x++)
            for (int y = startY; y < endY; y++)
            {
                if (!MetagameLocation.GridHasAt(x, y))
                    continue;

                // Cell offsets are in grid units and the edge vectors are in world units; only the
                // sign of each cross product is used.
                var tlVec = new Vector3(x - topLeftGPos.X, 0, y - topLeftGPos.Y);
                var blVec = new Vector3(x - bottomLeftGPos.X, 0, y - bottomLeftGPos.Y);
                var trVec = new Vector3(x - topRightGpos.X, 0, y - topRightGpos.Y);
                var brVec = new Vector3(x - bottomRightGPos.X, 0, y - bottomRightGPos.Y);

                if (_cross(tlVec, raycastData.tVec) > 0 && _cross(blVec, raycastData.lVec) > 0 &&
                    _cross(trVec, raycastData.rVec) > 0 && _cross(brVec, raycastData.bVec) > 0)
                    return true;
            }

        return false;
    }

    /// <summary>
    /// Picks the nearest position by squared distance over both collections; if both are empty, the
    /// result is Vector3.zero.
    /// </summary>
    private Vector3 _getClosestPos(RaycastData raycastData)
    {
        float minDistSqr = float.MaxValue;
        Vector3 closestPos = Vector3.zero;
        var centerPos = raycastData.center;

        foreach (var availablePos in MetagameLocation.AvailablePos)
        {
            int x = availablePos.X;
            int y = availablePos.Y;
            var worldPos = WorldGridMono.GridManagerMono.GridPosToWorldPos(new WorldGridSharedTypes.GridItemPos(x, y));
            float distance = (worldPos - centerPos).sqrMagnitude;
            if (distance < minDistSqr)
            {
                minDistSqr = distance;
                closestPos = worldPos;
            }
        }

        foreach (var availablePos in MetagameLocation.NotAvailableNearWorld)
        {
            int x = availablePos.Key.X;
            int y = availablePos.Key.Y;
            var worldPos = WorldGridMono.GridManagerMono.GridPosToWorldPos(new WorldGridSharedTypes.GridItemPos(x, y));
            float distance = (worldPos - centerPos).sqrMagnitude;
            if (distance < minDistSqr)
            {                
                minDistSqr = distance;
                closestPos = worldPos;
            }
        }

        return closestPos;
    }

    private RaycastData _projectCameraView(Camera cam)
    {
        return new RaycastData(cam);
    }

    void Update()
    {        
        // Outside a location, with the camera off or outside building state, the spring is
        // switched off instead.
        if (UserData.IsInLocation && _camera.enabled && EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building)
        {            
            if (_camera.pixelWidth != _lastPixelWidth || 
                _camera.pixelHeight != _lastPixelHeight || 
                _lastZoom != _eoCamera.CurrZoom)
            {
                Vector2 screenCenter = new Vector2(_camera.pixelWidth / 2.0f, _camera.pixelHeight / 2.0f);

                float xLeft, xRight, yBot, yTop;
                // Equal bounds would divide by zero below, so a fixed middle-sized rectangle is
                // used.
                if (_eoCamera.MaxZoomDistance == _eoCamera.MinZoomDistance)
                {
                    xLeft = 0.25f;
                    xRight = 0.75f;
                    yBot = 0.325f;
                    yTop = 0.725f;
                }
                else
                {
                    // t = (zoom - min) / (max - min). At t = 0 the rectangle spans x 0.15 to 0.85
                    // and y 0.2 to 0.8. At t = 1 it spans x 0.35 to 0.65 and y 0.45 to 0.65. At t
                    // = 0.5, xLeft is 0.25.
                    xLeft = Mathf.Lerp(0.15f, 0.35f, (_eoCamera.CurrZoom - _eoCamera.MinZoomDistance) / (_eoCamera.MaxZoomDistance - _eoCamera.MinZoomDistance));
                    xRight = Mathf.Lerp(0.85f, 0.65f, (_eoCamera.CurrZoom - _eoCamera.MinZoomDistance) / (_eoCamera.MaxZoomDistance - _eoCamera.MinZoomDistance));
                    yBot = Mathf.Lerp(0.2f, 0.45f, (_eoCamera.CurrZoom - _eoCamera.MinZoomDistance) / (_eoCamera.MaxZoomDistance - _eoCamera.MinZoomDistance));
                    yTop = Mathf.Lerp(0.8f, 0.65f, (_eoCamera.CurrZoom - _eoCamera.MinZoomDistance) / (_eoCamera.MaxZoomDistance - _eoCamera.MinZoomDistance));
                }

                // Screen y grows upward, so yTop is the larger value.
                _scrTopLeft = new Vector3(xLeft * _camera.pixelWidth, yTop * _camera.pixelHeight);
                _scrTopRight = new Vector3(xRight * _camera.pixelWidth, yTop * _camera.pixelHeight);
                _scrBottomRight = new Vector3(xRight * _camera.pixelWidth, yBot * _camera.pixelHeight);
                _scrBottomLeft = new Vector3(xLeft * _camera.pixelWidth, yBot * _camera.pixelHeight);
                _scrCenter = screenCenter;

                _lastPixelWidth = _camera.pixelWidth;
                _lastPixelHeight = _camera.pixelHeight;
            }

            var raycastData = _projectCameraView(_camera);
            bool isValid = _isValid(raycastData);

            // Reset to full speed each frame and lowered only while out of bounds.
            _eoCamera.DraggingCoeff = 1.0f;
            // A new spring starts only when none is already running.
            if (!isValid && !_spring.enabled)
            {
                var closestPos = _getClosestPos(raycastData);

                float param;
                var vectorToAdjust = raycastData.getAdjustVector(raycastData.center, closestPos - raycastData.center, out param);
                var newPos = _eoCamera.GetCenterObject().transform.position + vectorToAdjust;

                // Drag resistance rises steeply: param 0.6 gives 0.4^4, or about 0.026.
                _eoCamera.DraggingCoeff = Mathf.Pow(Mathf.Clamp01(1 - param), 4);

                // While the user drags, only the resistance applies; the spring starts once the
                // drag ends.
                if (!_eoCamera.IsDragged())
                    SpringPosition.Begin(_eoCamera.GetCenterObject(), newPos, 4);
            }
            else
            {
                // Stops the spring if the user grabs the camera, so the two movements do not
                // fight.
                if (_eoCamera.IsDragged() && _spring.enabled)
                {
                    _spring.enabled = false;
                }
            }
        }
        else
        {
            if (_spring.enabled)
                _spring.enabled = false;
        }
    }

    void Awake()
    {
        _camera = GetComponent<Camera>();
        _eoCamera = GetComponent<EoCamera>();
        // Assumes EoCamera is present on this object; the spring lives on the center object it
        // moves.
        _spring = _eoCamera.GetCenterObject().AddComponent<SpringPosition>();
        _spring.enabled = false;        
    }
}
