/*
 * Base for the pooled views of ScrollableList. Each node remembers the LinkedListNode of the item
 * it shows, so the list can find neighbouring items from it, and it reports a height that the list
 * uses to stack nodes. ScrollableList subscribes to onHeightChanged while the node is out of the
 * pool.
 */
using Common.Logger;

using System;
using System.Collections.Generic;
using UnityEngine;

    public abstract class ScrollableListNode<T> : UIForm where T : ScrollableItemData
    {
        protected static readonly Common.Logger.Logger log = Common.Logger.Logger.get(typeof(ScrollableListNode<T>));

        public Action onHeightChanged;

        public LinkedListNode<T> linkToData
        {
            get;
            private set;
        }

        public int dataIndex
        {
            get { return linkToData.Value.index; }
        }

        private Transform _cachedTransform;

        public Transform cachedTransform
        {
            get
            {
                if (_cachedTransform == null)
                    _cachedTransform = transform;
                return _cachedTransform;
            }
        }

        public abstract int height
        {
            get;
            protected set;
        }

        public void linkData(LinkedListNode<T> link)
        {
            // A null link or null item is logged and ignored, leaving the previous link and
            // content in place; otherwise setContent renders the new item.
            if (link == null || link.Value == null)
            {
                log.Error("Trying to link invalid data");
                return;
            }
            linkToData = link;
            setContent(linkToData.Value);
        }

        public abstract void setContent(T data);
    }
