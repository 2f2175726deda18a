/*
 * Base of grid encounters: a two-by-two grid item whose subclass reports its encounter type.
 */
using UnityEngine;

using WorldGridSharedTypes;

namespace WorldGridLogic {
    public abstract class Encounter : IGridItem {
        public abstract EncounterType EncounterType { get; }

        #region IGridItem

        public GridItemType ItemType {
            get { return GridItemType.ENCOUNTER; }
        }

        public int Width {
            get { return 2; }
        }

        public int Height {
            get { return 2; }
        }

        #endregion
    }
}
