/*
 * Base of logic buildings on the world grid: a one-by-one grid item with a position, building id,
 * terrain and a count of remaining activations, all tagged as serialized members. A building is
 * active while that count is above zero. createBuilding builds the concrete type from the building
 * data. SaveData writes the building back to user data at its cell, and subclasses call it after
 * each change of state.
 */
using UnityEngine;
using System.Linq;

using static Spark;

using WorldGridSharedTypes;

namespace WorldGridLogic {
    public abstract class Building : IGridItem {
        public abstract void OnClick(BuildingControllerBase controller);

        public abstract void AutoActivate();

        #region IGridItem

        public GridItemType ItemType {
            get { return GridItemType.BUILDING; }
        }

        public int Width {
            get { return 1; }
        }

        public int Height {
            get { return 1; }
        }

        #endregion

        [Member(1)]
        public int X { get; set; }

        [Member(2)]
        public int Y { get; set; }

        [Member(3)]
        public int BuildingId { get; protected set; }

        [Member(5)]
        public int Activations { get; protected set; }

        [Member(6)]
        public SharedTypes.TerrainType Terrain { get; protected set; }

        public bool Active { get { return Activations > 0; } }

        /// <summary>
        /// View controller that subclasses notify on activation and disable; it carries no Member
        /// tag.
        /// </summary>
        public BuildingControllerBase controller { get; set; }

        protected Building() {
        }

        protected Building(int activations, GridItemPos gridPos, BuildingData buildingData, SharedTypes.TerrainType terrain) {
            X = gridPos.X;
            Y = gridPos.Y;
            BuildingId = buildingData.Id;
            Activations = activations;
            Terrain = terrain;
        }


        public void SaveData() {
            UserData.AddGridItem(X, Y, this);
        }

        public static Building createBuilding(GridItemPos gridPos, BuildingWithReward param, SharedTypes.TerrainType terrain) {
            switch (param.BuildingData.BuildingType) {
            case SharedTypes.BuildingType.Treasure:
                return new TreasureBuilding(param.BuildingData.numberOfActivations, gridPos, param, terrain);
            case SharedTypes.BuildingType.Dungeon:
                // Dungeons get at most one activation whatever the data says: 3 becomes 1 and 0
                // stays 0.
                return new DungeonBuilding(Mathf.Min(param.BuildingData.numberOfActivations, 1), gridPos, param, terrain);
            case SharedTypes.BuildingType.Buff:
                return new BuffBuilding(gridPos, param, terrain);
            default:
                // Building types other than these three produce null.
                return null;
            }
        }
    }
}
