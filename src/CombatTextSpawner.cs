/*
 * Queues combat texts for one object and releases them above it over time, reusing instances per
 * prefab. Push takes a pooled or new instance and queues it with its push time. Update fires the
 * oldest once BattleSettings.CombatText.Delay has passed and stacks every text pushed within 0.1 s
 * of it above it. Fire places each text and gives it a callback that returns it to the pool or
 * destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatTextSpawner : MonoBehaviour
{
    /// <summary>
    /// Per-prefab pool limit; a pool can reach PoolSize + 1 entries because the return check uses
    /// &lt;=.
    /// </summary>
    private const int PoolSize = 10;
    private float m_time;

    private Queue<CombatTextInfo> m_queue = new Queue<CombatTextInfo>();
    [SerializeField]
    private Vector3 m_position = Vector3.zero;

    /// <summary>
    /// Idle instances keyed by the prefab's instance ID.
    /// </summary>
    private Dictionary<int, Queue<CombatTextInfo>> m_instancesByPrefabId = new Dictionary<int, Queue<CombatTextInfo>>(PoolSize);

    /// <summary>
    /// Pooled and queued texts are destroyed and the collections cleared when the object is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        foreach (var queue in m_instancesByPrefabId.Values)
        {
            foreach (var info in queue)
            {
                if (info.CombatText != null)
                    Destroy(info.CombatText.gameObject);
            }
            queue.Clear();
        }

        m_instancesByPrefabId.Clear();
        foreach (var info in m_queue)
        {
            if (info.CombatText != null)
                Destroy(info.CombatText.gameObject);
        }
        m_queue.Clear();
        m_time = 0f;

        // When left at zero, the offset defaults to the top of a UnitBehaviour's bounds on this
        // object, e.g. height 2 gives (0, 2, 0).
        if ( m_position == Vector3.zero )
        {
            UnitBehaviour unit = GetComponent<UnitBehaviour>();
            if ( unit != null )
            {
                m_position = Vector3.up * unit.GetBounds().size.y;
            }
        }
    }

    public void Push(CombatText prefab, string text)
    {
        Queue<CombatTextInfo> infoArray = null;

        int prefabId = prefab.GetInstanceID();
        if (!m_instancesByPrefabId.TryGetValue(prefabId, out infoArray))
        {
            infoArray = new Queue<CombatTextInfo>(PoolSize);
            m_instancesByPrefabId[prefabId] = infoArray;
        }

        CombatTextInfo info = null;
        if ((infoArray != null) && (infoArray.Count > 0))
        {
            info = infoArray.Dequeue();
            // Placement is reset here; Fire sets the real position later.
            info.CombatText.transform.position = Vector3.zero;
            info.CombatText.transform.rotation = Quaternion.identity;
        }

        if (info == null)
        {
            info = new CombatTextInfo(Instantiate(prefab, Vector3.zero, Quaternion.identity) as CombatText, prefabId);
        }
        info.CombatText.SetText(text);
        // Push time groups texts into batches in Update.
        info.PushTime = Time.time;
        m_queue.Enqueue(info);
    }

    private void Update()
    {
        // Time keeps accumulating while the queue is empty, so a text pushed after a pause can
        // fire on the next frame.
        m_time += Time.deltaTime;

        if (m_queue.Count == 0)
            return;

        if (m_time > BattleSettings.CombatText.Delay)
        {
            m_time = 0f;

            CombatTextInfo combatTextInfo = m_queue.Dequeue();
            combatTextInfo.CombatText.SetStartScale();

            float currentFirePushTime = combatTextInfo.PushTime;
            float height = combatTextInfo.CombatText.GetHeight();
            Vector3 pos = new Vector3(m_position.x, m_position.y, m_position.z);
            CombatText parentCombatText = Fire(combatTextInfo, pos);

            // Texts pushed within 0.1 s of the batch's first are fired this frame, each raised by
            // the previous one's height; heights 1 then 2 put the second and third at +1 and +3.
            // They skip their own move and scale and follow the first text's Animation transform.
            while (m_queue.Count > 0 && m_queue.Peek().PushTime < currentFirePushTime + 0.1f)
            {
                pos.y += height;

                combatTextInfo = m_queue.Dequeue();
                combatTextInfo.CombatText.SetStartScale();
                height = combatTextInfo.CombatText.GetHeight();
                CombatText combatText = Fire(combatTextInfo, pos, false);

                combatText.transform.parent = parentCombatText.Animation.transform;
            }
        }
    }

    private CombatText Fire(CombatTextInfo combatTextInfo, Vector3 position, bool animateMoveAndScale = true)
    {
        CombatText combatText = combatTextInfo.CombatText;
        int prefabId = combatTextInfo.PrefabId;

        // Placed at the spawner, then offset by the position's components along the spawner's
        // right, up and forward vectors.
        combatText.transform.parent = Veltelix.Common.SceneFolder.Get("Combat Text");
        combatText.transform.position = transform.position;
        combatText.transform.Translate(transform.right * position.x);
        combatText.transform.Translate(transform.up * position.y);
        combatText.transform.Translate(transform.forward * position.z);

        // Resets scale and parent, undoing the stacking reparent, before pooling. If the pool is
        // gone, as after OnEnable or OnDestroy cleared it, or is over the limit, the instance is
        // destroyed after one second.
        System.Action<CombatText> onDone = (CombatText x) =>
        {
            Queue<CombatTextInfo> infoArray = null;
            if (m_instancesByPrefabId.TryGetValue(prefabId, out infoArray) &&
                infoArray.Count <= PoolSize)
            {
                combatText.SetStartScale();
                combatText.transform.parent = Veltelix.Common.SceneFolder.Get("Combat Text");
                infoArray.Enqueue(combatTextInfo);
            }
            else if (combatText != null)
            {
                Destroy(combatText.gameObject, 1f);
            }
        };

        combatText.Fire(onDone, animateMoveAndScale);

        return combatText;
    }

    /// <summary>
    /// Pairs an instance with its pool key and the time it was pushed.
    /// </summary>
    private class CombatTextInfo
    {
        private CombatText m_combatText;

        private int m_prefabId = -1;
        public CombatTextInfo(CombatText combatText, int prefabId)
        {
            m_combatText = combatText;
            m_prefabId = prefabId;
        }

        public CombatText CombatText
        {
            get
            {
                return m_combatText;
            }
        }

        public int PrefabId
        {
            get
            {
                return m_prefabId;
            }
        }

        public float PushTime
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Destroys idle and waiting instances; texts still playing find no pool key in their callback
    /// and destroy themselves.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var infoQueue in m_instancesByPrefabId.Values)
        {
            foreach (var info in infoQueue)
            {
                var combatText = info.CombatText;
                if ((combatText != null) && (combatText.gameObject != null))
                    Destroy(combatText.gameObject);
            }
            infoQueue.Clear();
        }
        m_instancesByPrefabId.Clear();

        foreach (var info in m_queue)
        {
            var combatText = info.CombatText;
            if ((combatText != null) && (combatText.gameObject != null))
                Destroy(combatText.gameObject);
        }
        m_queue.Clear();

    }
}
