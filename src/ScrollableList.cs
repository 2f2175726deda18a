/*
 * Implements a recycled scrolling list. All items live in DataList, a linked list whose entries
 * carry a running index, while only a small set of pooled view nodes in activeNodes is linked to
 * the items near the visible area. updateList first drops nodes whose items were removed or
 * ignored and seeds a first node. It then keeps extending the chain at whichever end is still
 * inside an enlarged clip area, reusing the node at the far end when it has left that area, or
 * drawing a fresh one from NodePool otherwise. Node positions follow from node heights through
 * repositionNodes. onAwake builds the pool and hooks scrolling and data removal to updateList, and
 * the other handlers rely on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Veltelix.Common;
using UnityEngine;

    public abstract partial class ScrollableList<DType, NType> : UIForm, IScrollableList 
            where DType : ScrollableItemData 
            where NType : ScrollableListNode<DType>
    {
        [SerializeField] private UIScrollView _scrollView;
        /// <summary>
        /// How many nodes NodePool creates up front; the pool may create more later on demand.
        /// </summary>
        [SerializeField] private int _numberOfNodes = 20;
        [SerializeField] private int _maxNumberOfNodes = 20; // Buffer size
        /// <summary>
        /// Scene template handed to NodePool, which clones it and then destroys it.
        /// </summary>
        [SerializeField] private NType _node;
        
        private NodePool _nodePooler;
        private UIPanel _cachedPanel;
        /// <summary>
        /// Kept top to bottom in the same order as the data items they are linked to.
        /// </summary>
        private LinkedList<NType> _activeNodes = new LinkedList<NType>();
        private DataList _dataList = new DataList();
        private Bounds? _bounds;

        protected LinkedList<NType> activeNodes
        {
            get { return _activeNodes; }
            private set { _activeNodes = value; }
        }
        
        protected DataList dataList
        {
            get { return _dataList; }
            private set { _dataList = value; }
        }

        public bool hasData
        {
            get { return !dataList.isEmpty; }
        }

        public void clearData()
        {
            dataList.clear();
        }

        public void addData(IEnumerable<DType> data)
        {
            foreach (var item in data)
                dataList.addLast(item);
        }

        public UIPanel cachedPanel
        {
            get
            {
                if (_cachedPanel == null)
                    _cachedPanel = this.GetComponent<UIPanel>();
                return _cachedPanel;
            }
        }

        protected UIScrollView scrollView
        {
            get { return _scrollView; }
        }

        private NType _getNodeFromPool()
        {
            NType node = _nodePooler.get();
            // Each node fetched from the pool answers a height change by re-laying the whole chain
            // downward from the first node; _returnNodeToPool removes this handler again.
            node.onHeightChanged += () => repositionNodes(RepositionMode.Downward_All);
            return node;
        }

        private void _returnNodeToPool(NType node)
        {
            // Remove all event handlers
            node.onHeightChanged = null;
            _nodePooler.returnToPool(node);
        }

        private void _returnNodesToPool(IEnumerable<NType> nodes)
        {
            foreach (var node in nodes)
                node.onHeightChanged = null;
            foreach (var node in nodes) _nodePooler.returnToPool(node);
        }

        /// <summary>
        /// Walks from first along next, placing each node one upper-node height away from the
        /// previous node in direction; first itself is placed only when previous(first) exists.
        /// </summary>
        private void _repositionNodes(
                LinkedListNode<NType> first, 
                ScrollableNodeLinkMode next, 
                ScrollableNodeLinkMode previous, 
                Vector3 direction
                )
        {
            // Example, downward: A sits at y=0 with height 40, followed by B and C. A stays put, B
            // goes to y=-40, and C goes to B's y minus B's height. Upward, the offset is the moved
            // node's own height instead of its neighbour's.
            var previousNode = first != null ? previous(first) : null; 
            var node = first;
            while (node != null)
            {
                if (previousNode != null)
                    node.Value.transform.localPosition = previousNode.Value.transform.localPosition +
                        direction * (direction.y > 0 ? node.Value.height : previousNode.Value.height);
                previousNode = node;
                node = next(node);
            }
        }

        protected virtual void repositionNodes(RepositionMode mode)
        {
            switch (mode)
            {
                case RepositionMode.Downward_All:
                    _repositionNodes(activeNodes.First, 
                            n => n.Next, 
                            n => n.Previous, Vector3.down);
                    break;
                case RepositionMode.Downward_LastOne:
                    // The LastOne modes start at an end node whose outward neighbour is null, so
                    // only that end node moves. Downward_LastOne puts the last node below the one
                    // before it, and Upward_LastOne puts the first node above the one after it.
                    _repositionNodes(activeNodes.Last, 
                            n => n.Next, 
                            n => n.Previous, Vector3.down);
                    break;
                case RepositionMode.Upward_All:
                    // Upward_All keeps the last node fixed and stacks every earlier node above it.
                    _repositionNodes(activeNodes.Last, 
                            n => n.Previous, 
                            n => n.Next, Vector3.up);
                    break;
                case RepositionMode.Upward_LastOne:
                    _repositionNodes(activeNodes.First, 
                            n => n.Previous, 
                            n => n.Next, Vector3.up);
                    break;
            }
        }

        protected enum RepositionMode
        {
            Downward_All,
            Downward_LastOne,
            Upward_All,
            Upward_LastOne
        }

        private void _linkData(LinkedListNode<NType> node, LinkedListNode<DType> data)
        {
            node.Value.linkData(data);
        }

        private Bounds _getScrollableAreaBounds()
        {
            // finalClipRegion holds centre x, centre y, width and height in panel space. The
            // corners are the centre minus and plus half the size, then moved to world space.
            Vector4 clippingRegion = scrollView.panel.finalClipRegion;
            Vector3 lowerLeftCorner = scrollView.panel.cachedTransform.TransformPoint(
                new Vector3(
                    clippingRegion.x - (clippingRegion.z / 2),
                    clippingRegion.y - (clippingRegion.w / 2),
                    0)
                );
            Vector3 upperRightCorner = scrollView.panel.cachedTransform.TransformPoint(
                new Vector3(
                    clippingRegion.x + (clippingRegion.z / 2),
                    clippingRegion.y + (clippingRegion.w / 2),
                    0)
                );

            Bounds areaBounds = new Bounds(lowerLeftCorner, Vector3.zero);
            areaBounds.Encapsulate(upperRightCorner);

            // Depth extent is set to float.MaxValue so Contains never rejects a node for its z
            // position.
            areaBounds.extents = new Vector3(
                areaBounds.extents.x,
                areaBounds.extents.y,
                float.MaxValue
            );

            // Enlarge the bounds by 40%
            areaBounds.extents *= 1.4f;
            // Example: a 400 by 600 clip centred at the origin with an identity transform gives
            // extents 200 and 300, grown to 280 and 420. Nodes are therefore added somewhat before
            // they enter the visible area.
            return areaBounds;
        }
        
        public void updateList(float defaultDragAmount = 0f, bool checkRemoved = false)
        {
            // An inactive list does nothing; onEnable calls updateList again when it becomes
            // active.
            if (!gameObject.activeInHierarchy)
                return;

            var anyChanges = false;

            #region Remove not needed nodes
            if (checkRemoved)
            {
                // Before any node is kept, a node is dropped when its own item is flagged removed
                // or ignored. Once a node is kept, nextActiveData holds the item that must follow
                // it, and each later node survives only if it links to exactly that item. Dropped
                // nodes do not advance nextActiveData, so the next node is compared with the same
                // expected item.
                var node = activeNodes.First;
                var nextActiveData = (LinkedListNode<DType>)null;
                var wasFirst = false;
                while (node != null)
                {
                    var nextNode = node.Next;
                    if (nextActiveData != null
                            ? nextActiveData != node.Value.linkToData
                            : (node.Value.linkToData.Value.removed || node.Value.linkToData.Value.ignored))
                    {
                        // Records that the top node went away, which triggers a scroll reset after
                        // re-layout.
                        if (node.Previous == null)
                            wasFirst = true;

                        // Return node back to the pool
                        _returnNodeToPool(node.Value);
                        activeNodes.Remove(node);
                        anyChanges = true;
                    }
                    else if (nextActiveData != null)
                        nextActiveData = dataList.getNextActive(nextActiveData);
                    else
                        nextActiveData = dataList.getNextActive(node.Value.linkToData);

                    node = nextNode;
                }
                if (anyChanges)
                {
                    // Remaining nodes are closed up from the first node downward.
                    repositionNodes(RepositionMode.Downward_All);
                    if (wasFirst)
                        _scrollView.ResetPosition();
                }
            }
            #endregion

            if (dataList.firstActive == null)
                return; // No data for showing, nothing to do

            #region Expand list if needed
            var scrollableArea = _getScrollableAreaBounds();
            // With no active node, one node is bound to the first non-ignored item. The scroll
            // view is then reset and set to defaultDragAmount, which is 0 by default.
            if (activeNodes.First == null && dataList.firstActive != null) 
            {
                // List doesn't contain any nodes - add first one
                activeNodes.AddFirst(_getNodeFromPool());
                _linkData(activeNodes.First, dataList.firstActive);
                anyChanges = true;

                //// Recalculate scroll area and reset position
                scrollView.RecalculateBounds();
                scrollView.ResetPosition();

                scrollView.SetDragAmountY(defaultDragAmount, false); 
            }

            while (true)
            {
                // Move to upward
                var anyMove = false;
                var lastNode = activeNodes.Last;
                // Downward step: runs when the last node still lies inside the enlarged area and a
                // further non-ignored item exists. A fresh pool node is taken when the chain has
                // one node or its second node is inside the area. Otherwise the first node has
                // left the area above and is moved to the end. The new last node gets the item
                // after the old last node's item and is placed below its neighbour.
                if (dataList.getNextActive(lastNode.Value.linkToData) != null 
                        && scrollableArea.Contains(lastNode.Value.cachedTransform.position)) 
                {
                    if ((activeNodes.First.Next == null) 
                        || (scrollableArea.Contains(activeNodes.First.Next.Value.cachedTransform.position))) 
                        { 
                             //// if list have two nodes completly inside we should create new node from pool
                             //// as we can't move first to the end.

                             // Move first node to the end 
                             // Or create new node from the pool => GC !!!
                            activeNodes.AddLast(_getNodeFromPool());
                    }
                    else
                    { 
                        activeNodes.AddLast(activeNodes.First.Value); // Move
                        activeNodes.RemoveFirst(); 
                    }

                    _linkData(activeNodes.Last, dataList.getNextActive(lastNode.Value.linkToData));
                    repositionNodes(RepositionMode.Downward_LastOne);
                    anyMove = true;
                    anyChanges = true;
                }

                var firstNode = activeNodes.First;
                // Upward step mirrors the downward one. The last node is recycled to the front
                // unless the node before it is inside the area. The new first node takes the item
                // before the old first node's item and is placed above its neighbour.
                if (dataList.getPreviousActive(firstNode.Value.linkToData) != null 
                        && scrollableArea.Contains(firstNode.Value.cachedTransform.position))
                {
                    // Move lastNode up
                    if (activeNodes.Last.Previous == null
                        || scrollableArea.Contains(activeNodes.Last.Previous.Value.cachedTransform.position))
                    {
                        //// if list have two nodes completly inside we should create new node from pool
                        //// as we can't move first to the end.

                        // Move node to the first 
                        // Or create new node from the pool => GC !!!
                        activeNodes.AddFirst(_getNodeFromPool());
                    }
                    else
                    { 
                        // Move node to the first  
                        activeNodes.AddFirst(activeNodes.Last.Value);  // Move !!!
                        activeNodes.RemoveLast(); 
                    }

                    _linkData(activeNodes.First, dataList.getPreviousActive(firstNode.Value.linkToData));
                    repositionNodes(RepositionMode.Upward_LastOne);
                    anyMove = true;
                    anyChanges = true;
                }

                // The loop ends only after a pass in which neither end changed, so one call can
                // add or recycle several nodes, for example after a long drag.
                if (!anyMove)
                    break;
            }
            #endregion

            // Subclasses are notified once per call, after all removals and moves.
            if (anyChanges)
                onActiveNodesChanged();
        }

        protected virtual void onScrollViewMoved(Vector2 delta)
        {
            updateList();
        }

        protected virtual void onActiveNodesChanged()
        { }

        protected override void onEnable()
        {
            // Uses the pool created in onAwake, hiding every queued node before the chain is
            // rebuilt.
            _nodePooler.hideAllNodes();
            updateList();
            scrollView.ResetPosition();

            traverseTree();
            propagateColor();
        }

        protected override void onDisable()
        {
            // The null check skips returning nodes when no pool exists yet. activeNodes is emptied
            // either way, so the next updateList seeds a fresh chain.
            if (_nodePooler != null)
                _returnNodesToPool(activeNodes);
            activeNodes.Clear();
        }

        protected override void onAwake()
        {
            _nodePooler = new NodePool(this, _node, _numberOfNodes, 1000);
            scrollView.onMovedBy += onScrollViewMoved;

            // Any removal or clear in DataList runs a pass with checkRemoved, so nodes bound to
            // removed items are recycled.
            dataList.onDataRemoved += () => updateList(checkRemoved: true);
        }

        #region Node Pool

        public partial class NodePool
        {
            /// <summary>
            /// Holds inactive nodes ready to be handed out.
            /// </summary>
            private Queue<NType> _queue = new Queue<NType>();
            private NType _prefab;
            private int _counter;
            private ScrollableList<DType, NType> _scrollableList;

            public NodePool(ScrollableList<DType, NType> scrollableList, NType node, int count, int maxCount)
            {
                _scrollableList = scrollableList;
                // emptySlots is the larger of count and maxCount and drops by one per
                // instantiation, including the prewarmed clones. With 20 and 1000, the pool can
                // later create 980 more nodes.
                emptySlots = Mathf.Max(count, maxCount);
                node.gameObject.SetActive(false);
                _prefab = node;
                for (int i = 0; i < count; ++i)
                    _instantiatePrefab();
                // The template is detached so it leaves the hierarchy at once, since Unity's
                // Destroy takes effect later in the frame. When count is above zero, the first
                // clone becomes the source for later clones.
                node.transform.parent = null;
                UnityEngine.Object.Destroy(node.gameObject);
                // Create real prefab for clone
                if (count > 0)
                    _prefab = _queue.Peek();
                // Hide all nodes
                hideAllNodes();
            }

            // Node that we can instantiate when our pool is empty
            // We use this to restrict pool instantiations. If list is long and contains many nodes
            // we may create really huge pool
            public int emptySlots
            {
                get;
                private set;
            }

            public int count
            {
                get { return _queue.Count; }
            }

            public NType get()
            {
                // Instantiate new one if we have empty node slots
                if (count == 0 && emptySlots > 0)
                {
                    // A clone is created only when the queue is empty and emptySlots is above
                    // zero; traverseTree runs after it.
                    _instantiatePrefab();
                    _scrollableList.traverseTree();
                }
                // When the queue is still empty because no slots remain, get returns null.
                var node = count > 0 ? _queue.Dequeue() : null;
                if (node != null)
                    node.gameObject.SetActive(true);
                return node;
            }

            public void returnToPool(NType node)
            {
                // Returned nodes are deactivated and queued for reuse in first-in, first-out
                // order.
                node.gameObject.SetActive(false);
                _queue.Enqueue(node);
            }

            public void hideAllNodes()
            {
                foreach (var node in _queue)
                    node.gameObject.SetActive(false);
            }

            private NType _instantiatePrefab()
            {
                // Clones copy the prefab's world position and rotation and share its parent. They
                // then get unit scale, identity local rotation and the names Item_0, Item_1 and so
                // on from _counter.
                var node = UnityEngine.Object.Instantiate(_prefab, _prefab.transform.position, 
                        _prefab.transform.rotation) as NType;
                node.transform.parent = _prefab.transform.parent;
                node.transform.localScale = Vector3.one;
                node.transform.localRotation = Quaternion.identity;
                node.gameObject.SetActive(false);
                node.name = "Item_" + _counter++;
                _queue.Enqueue(node);
                emptySlots--;
                return node;
            }
        }
        #endregion

        #region Data List

        /// <summary>
        /// Picks a neighbour of a node, which lets _repositionNodes walk in either direction.
        /// </summary>
        protected delegate LinkedListNode<NType> ScrollableNodeLinkMode(LinkedListNode<NType> item);

        public class DataList
        {
            private LinkedList<DType> _data = new LinkedList<DType>();

            /// <summary>
            /// Invoked after every removal and clear; the owning list assigns it in onAwake.
            /// </summary>
            public Action onDataRemoved = null;

            public LinkedListNode<DType> first
            {
                get { return this._data.First; }
            }

            public LinkedListNode<DType> last
            {
                get { return this._data.Last; }
            }

            public bool isEmpty { get { return _data.First == null; } }
            public int count
            {
                get
                {
                    // Count is derived from the end indexes: items indexed -1 to 2 give 2 - (-1) +
                    // 1 = 4.
                    return this.first != null ? last.Value.index - first.Value.index + 1 : 0;
                }
            }

            public void addFirst(DType data)
            {
                // Indexes extend outward from the current ends. Adding A, B and C at the end gives
                // 0, 1 and 2, and then adding D at the front gives -1. The first item on an empty
                // list gets 0.
                data.index = (first != null) ? first.Value.index - 1 : 0;

                this._data.AddFirst(data);
            }

            public void addLast(DType data)
            {
                data.index = (last != null) ? last.Value.index + 1 : 0;

                this._data.AddLast(data);
            }

            public void removeFirst()
            {
                // The removed flag is set before unlinking, so the removal pass that onDataRemoved
                // starts sees it on nodes still bound to this item.
                _data.First.Value.removed = true;
                this._data.RemoveFirst();
                onDataRemoved();
            }

            public void removeLast()
            {
                _data.Last.Value.removed = true;
                this._data.RemoveLast();
                onDataRemoved();
            }

            public void remove(LinkedListNode<DType> node)
            {
                node.Value.removed = true;
                this._data.Remove(node);
                onDataRemoved();
            }

            public int getCountToTheLeft(LinkedListNode<DType> node)
            {
                // Both side counts come from index differences, not from walking the list.
                return this.first != null ? node.Value.index - first.Value.index : 0;
            }

            public int getCountToTheRight(LinkedListNode<DType> node)
            {
                return this.last != null ? last.Value.index - node.Value.index : 0;
            }

            public LinkedListNode<DType> firstActive
            {
                // The ends skip ignored items, and both properties return null when every item is
                // ignored.
                get { return first == null ? null : (first.Value.ignored ? getNextActive(first) : first); }
            }

            public LinkedListNode<DType> lastActive
            {
                get { return last == null ? null : (last.Value.ignored ? getPreviousActive(last) : last); }
            }

            public LinkedListNode<DType> getNextActive(LinkedListNode<DType> node)
            {
                // The search starts at the neighbour, so the given node itself is never returned.
                node = node.Next;
                while (node != null && node.Value.ignored)
                    node = node.Next;
                return node;
            }

            public LinkedListNode<DType> getPreviousActive(LinkedListNode<DType> node)
            {
                node = node.Previous;
                while (node != null && node.Value.ignored)
                    node = node.Previous;
                return node;
            }

            public void clear()
            {
                // Every item is flagged removed before the list is emptied, so nodes still bound
                // to them are dropped on the following removal pass.
                foreach (var dt in _data)
                    dt.removed = true;
                _data.Clear();
                onDataRemoved();
            }
        }

        #endregion
    }
