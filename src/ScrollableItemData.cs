public abstract class ScrollableItemData
    {
        protected ScrollableItemData()
        { }

        // Changing this property to true will make data item to be removed
        // from list in Update loop
        public bool removed
        {
            get;
            set;
        }

        // Changing this propety will not make data item to be removed from the list
        // But this is more lightweight that "removed" so use it if you don't change
        // data a lot, but need to check if data item should be displayed somewhere,
        // for example in subset of all data
        public bool ignored
        {
            get;
            set;
        }

        // Data index is a world position of data item for Linked list manager
        // This also will be real data viewer item index inside the scrolline list
        // viewer = "showing in the 3D scene"
        public int index
        {
            get;
            set;
        }
    }
