using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using WorldGridLogic;
using WorldGridSharedTypes;

/// <summary>
/// Waves over the island: a block the player places sets off the blocks around it ring by
/// ring, and a completed zone sets off its blocks from the last placed one outwards. Setting
/// off a block plays its animations. The grid hands in its lookups when it is built and they
/// are dropped when it shuts down.
/// </summary>
public class WorldBlockWaveController : MonoBehaviour
{
    private const float RING_DELAY = 0.05f;

    private static WorldBlockWaveController _instance;

    public static WorldBlockWaveController instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("WorldBlockWaveController");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<WorldBlockWaveController>();
            }
            return _instance;
        }
    }

    public static Func<int, int, IGridItem> gridGetAt;
    public static Func<int, int, WorldBlock> zoneManagerGetAt;
    public static Func<int, int, GameObject> monoGetAt;
    public static Func<int, int, GameObject> monoGetAvailablePosAt;
    public static Func<Dictionary<GridItemPos, List<ZoneInfoShort>>> oneStepToClosePos;
    public static Func<HashSet<GridItemPos>> getAvailablePoisions;

    /// <summary>
    /// Set while the grid replays a saved island, when no wave plays.
    /// </summary>
    public bool initStage;

    private GridItemPos? _lastPlaced;

    public void onWorldGridInit()
    {
        StopAllCoroutines();
        _lastPlaced = null;
    }

    public void onWorldGridShutDown()
    {
        StopAllCoroutines();
        _lastPlaced = null;
        gridGetAt = null;
        zoneManagerGetAt = null;
        monoGetAt = null;
        monoGetAvailablePosAt = null;
        oneStepToClosePos = null;
        getAvailablePoisions = null;
    }

    /// <summary>
    /// The wave runs over the world blocks of the rings around the cell, as far as the outline
    /// glow reaches.
    /// </summary>
    public void onBlockPlaced(int x, int y)
    {
        _lastPlaced = new GridItemPos(x, y);
        if (initStage || gridGetAt == null || monoGetAt == null)
        {
            return;
        }
        var rings = new List<List<GridItemPos>>();
        for (int r = 0; r < GridOutlineGlowEffect.GLOW_WAVE_LENGTH_ON_BLOCK_PLACED; r++)
        {
            var ring = new List<GridItemPos>();
            for (int i = x - r; i <= x + r; i++)
            {
                for (int j = y - r; j <= y + r; j++)
                {
                    if (Math.Max(Math.Abs(i - x), Math.Abs(j - y)) == r && gridGetAt(i, j) is WorldBlock)
                    {
                        ring.Add(new GridItemPos(i, j));
                    }
                }
            }
            rings.Add(ring);
        }
        StartCoroutine(playRings(rings));
    }

    /// <summary>
    /// The wave runs over the zone's blocks, found from the last placed block through the
    /// blocks that hold quarters of the zone.
    /// </summary>
    public void onZoneComplete(int zoneId)
    {
        if (initStage || !_lastPlaced.HasValue || zoneManagerGetAt == null || monoGetAt == null)
        {
            return;
        }
        var rings = new List<List<GridItemPos>>();
        var seen = new HashSet<GridItemPos> { _lastPlaced.Value };
        var ring = new List<GridItemPos> { _lastPlaced.Value };
        while (ring.Count > 0)
        {
            rings.Add(ring);
            var next = new List<GridItemPos>();
            foreach (GridItemPos pos in ring)
            {
                foreach (GridItemPos side in new[] { GridItemPos.Left, GridItemPos.Right, GridItemPos.Up, GridItemPos.Down })
                {
                    GridItemPos neighbour = pos + side;
                    if (!seen.Contains(neighbour) && holdsZone(zoneManagerGetAt(neighbour.X, neighbour.Y), zoneId))
                    {
                        seen.Add(neighbour);
                        next.Add(neighbour);
                    }
                }
            }
            ring = next;
        }
        StartCoroutine(playRings(rings));
    }

    /// <summary>
    /// Tints the parts of a block object, as the phantom of a block shows it.
    /// </summary>
    public void getBlockGlowing(WorldBlock block, GameObject blockMono, Color tint)
    {
        if (block == null || blockMono == null)
        {
            return;
        }
        foreach (MeshRenderer renderer in blockMono.GetComponentsInChildren<MeshRenderer>())
        {
            renderer.material.color = tint;
        }
    }

    private static bool holdsZone(WorldBlock block, int zoneId)
    {
        if (block == null)
        {
            return false;
        }
        foreach (WorldBlockPart part in block.Parts)
        {
            if (part.ZoneId == zoneId)
            {
                return true;
            }
        }
        return false;
    }

    private IEnumerator playRings(List<List<GridItemPos>> rings)
    {
        foreach (List<GridItemPos> ring in rings)
        {
            foreach (GridItemPos pos in ring)
            {
                GameObject go = monoGetAt != null ? monoGetAt(pos.X, pos.Y) : null;
                if (go == null)
                {
                    continue;
                }
                foreach (Animation anim in go.GetComponentsInChildren<Animation>())
                {
                    anim.Play();
                }
            }
            yield return new WaitForSeconds(RING_DELAY);
        }
    }
}
