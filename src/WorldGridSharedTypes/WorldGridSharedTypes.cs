using System;
using System.Collections;

namespace WorldGridSharedTypes
{
	/// <summary>
	/// Enumberation of event types
	/// </summary>
	public enum GameEventType {
		ACTIVE_BLOCK_PLACE_ON_GRID,		// Event to trigger when the player places a block on teh grid
		ACTIVE_BLOCK_CHANGE_VALUE,
		ACTIVE_BLOCK_CHANGE_VISIBLE,
		ACTIVE_BLOCK_PHANTOM_VISIBLE,
		GRID_ITEM_ADDED,
		ZONE_COMPLETE,
		ZONE_CHANGED_TERRAIN,
		ZONE_UPDATE_MATERIAL,
		ZONING_COMPLETE,
		CLICK_ON_WORLD_BLOCK,
		CLICK_ON_ENCOUNTER
	};
	
   
// EVENTS DEFINITIONS
	
	/// <summary>
	/// Model class to for events
	/// </summary>
	public class EventBase 
	{
		public GameEventType Type{ get; private set; }
		public Hashtable Params{ get; private set; }
		
		public EventBase(GameEventType eventType, Hashtable eventParams)
		{
			// A null table is replaced with an empty one, so Params is never null.
			if(eventParams == null) {
				eventParams = new Hashtable();
			}
			this.Type = eventType;
			this.Params = eventParams;
		}
		
		/// <summary>
		/// A missing key throws when T is a value type and gives null otherwise; a wrong type
		/// throws InvalidCastException.
		/// </summary>
		public T Get<T>(object key) {
			return (T)Params[key];
		}
	}


	/// <summary>
	/// Event which represnt's a user placing a block on the bigger grid.
	/// </summary>
	public class ActiveBlockPlaceOnGridEvent : EventBase
	{
		public int X { get; private set; }
		public int Y { get; private set; }
		public bool DragAndDrop { get; private set; }
		
		/// <summary>
		/// The coordinates are kept in properties, not in Params, so Get cannot read them.
		/// </summary>
		public ActiveBlockPlaceOnGridEvent(int x, int y, bool dragAndDrop) : base(GameEventType.ACTIVE_BLOCK_PLACE_ON_GRID, new Hashtable() )
		{ 
			this.X = x;
			this.Y = y;
			this.DragAndDrop = dragAndDrop;
		}
	}
	
	
}
