using UnityEngine;

using WorldGridSharedTypes;

namespace WorldGridLogic
{
	public partial class GridManager
	{
		/// <summary>
		/// Outlines in the editor the available positions (green), the cells that touch the island
		/// only at a corner (yellow) and the detached world blocks (red).
		/// </summary>
		public void OnDrawGizmos()
		{
			var size = new Vector3(CELL_SIZE, 0.1f, CELL_SIZE);

			Gizmos.color = Color.green;
			foreach (GridItemPos pos in m_availablePositions)
			{
				Gizmos.DrawWireCube(new Vector3(pos.X * CELL_SIZE, 0, pos.Y * CELL_SIZE), size);
			}

			Gizmos.color = Color.yellow;
			foreach (GridItemPos pos in m_notAvailableNearWorld.Keys)
			{
				Gizmos.DrawWireCube(new Vector3(pos.X * CELL_SIZE, 0, pos.Y * CELL_SIZE), size);
			}

			Gizmos.color = Color.red;
			foreach (GridItemPos pos in m_detachedPositions)
			{
				Gizmos.DrawWireCube(new Vector3(pos.X * CELL_SIZE, 0, pos.Y * CELL_SIZE), size);
			}
		}
	}
}
