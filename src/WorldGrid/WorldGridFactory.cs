/*
 * Turns grid items into Unity GameObjects by picking a view builder from each item's ItemType, and
 * builds plain block and portal data objects. Instantiate returns null for a null item as well as
 * for an unsupported type, so callers must check for null.
 */
using UnityEngine;

using WorldGridLogic;
using WorldGridMono;
using WorldGridSharedTypes;

namespace WorldGrid
{
	public static class WorldGridFactory{
		public static GameObject Instantiate( IGridItem item ){
			if( item == null )
				return null;
			
			// Each case casts the item to the concrete class for its ItemType, so an item whose
			// class does not match its declared ItemType throws InvalidCastException here.
			switch( item.ItemType ){
			case GridItemType.WORLD_BLOCK:
			{
				var block = (WorldBlock)item;
				return WorldBlockMono.Create( block );
			}
				
			case GridItemType.PATTERN_BLOCK:
			{
				var block = (PatternBlock)item;
				return WorldBlockMono.Create( block );
			}
				
			case GridItemType.JOKER_BLOCK:
			{
				var block = (JokerBlock)item;
				// Only the joker's Type is passed on, not the block itself.
				return JokerBlockMono.Create( block.Type );
			}
				
			case GridItemType.ENCOUNTER:
			{
				var encounter = (Encounter)item;
				return EncounterMono.Create( encounter );
			}
				
			case GridItemType.BUILDING:
			{
				var building = (Building)item;
				return BuildingMono.Create( building.BuildingId, building.Terrain );
			}
				
			default:
				// Unhandled types only log a warning rather than throwing.
				Debug.LogWarning( string.Format( "Case for {0} not implemented", item.ItemType ) );
				return null;
			}
		}
		
		public static WorldBlock CreateWorldBlock( SharedTypes.TerrainType p00, SharedTypes.TerrainType p01, SharedTypes.TerrainType p10, SharedTypes.TerrainType p11 ){
			return new WorldBlock( p00, p01, p10, p11 );
		}
		
		public static PatternBlock CreatePatternBlock( int patternId, SharedTypes.TerrainType p00, SharedTypes.TerrainType p01, SharedTypes.TerrainType p10, SharedTypes.TerrainType p11 ){
			return new PatternBlock( patternId, p00, p01, p10, p11 );
		}
		
		public static PvpPortal CreateDefenderPortal(){
			return PvpPortal.CreateAndRequestFromServer( true );
		}
	}
}
