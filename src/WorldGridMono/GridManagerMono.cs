using System;
using System.Collections.Generic;

using UnityEngine;

using Common;
using Data;
using WorldGridLogic;
using WorldGridSharedTypes;

namespace WorldGridMono
{
	/// <summary>
	/// The scene side of the grid: the objects of placed items and the markers of available
	/// positions, under one parent. Cell (X, Y) is centred at world (X * 2, 0, Y * 2); its
	/// quarters are one world unit wide.
	/// </summary>
	public class GridManagerMono
	{
		public const string WorldGridName = "WorldGrid Island";
		private const string AvailablePosName = "WorldGrid AvailablePositions";

		private GameObject m_parent;
		private GameObject m_availableParent;
		private readonly Dictionary<GridItemPos, GameObject> m_objects = new Dictionary<GridItemPos, GameObject>();
		private readonly Dictionary<GridItemPos, GameObject> m_availablePos = new Dictionary<GridItemPos, GameObject>();
		private bool m_availablePosVisible = true;

		#region positions
		public static Vector3 GridPosToWorldPos(GridItemPos pos)
		{
			return new Vector3(pos.X * GridManager.CELL_SIZE, 0, pos.Y * GridManager.CELL_SIZE);
		}

		public static GridItemPos WorldPosToGridPos(Vector3 worldPos)
		{
			return new GridItemPos(
				Mathf.FloorToInt(worldPos.x / GridManager.CELL_SIZE + 0.5f),
				Mathf.FloorToInt(worldPos.z / GridManager.CELL_SIZE + 0.5f));
		}

		/// <summary>
		/// The quarter under a world position, on the grid twice as fine: block (X, Y) holds
		/// quarters 2X and 2X + 1 across and 2Y and 2Y - 1 down.
		/// </summary>
		public static GridItemPos WorldPosToSmallGridPos(Vector3 worldPos)
		{
			return new GridItemPos(Mathf.FloorToInt(worldPos.x) + 1, Mathf.FloorToInt(worldPos.z));
		}

		/// <summary>
		/// Where the ray from the main camera through the screen point meets the ground plane;
		/// the origin when there is no camera or the ray misses it.
		/// </summary>
		public static Vector3 GetPosUnderScreenPoint(Vector3 screenPos)
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				return Vector3.zero;
			}
			Ray ray = camera.ScreenPointToRay(screenPos);
			var ground = new Plane(Vector3.up, Vector3.zero);
			float enter;
			return ground.Raycast(ray, out enter) ? ray.GetPoint(enter) : Vector3.zero;
		}

		public static Vector3 GetPosUnderCursor()
		{
			return GetPosUnderScreenPoint(Input.mousePosition);
		}
		#endregion

		public static void TryDestroyOrReturnToPool(GameObject go)
		{
			if (go != null)
			{
				MonoGridItem.DestroyOrPool(go);
			}
		}

		public GameObject GetParent()
		{
			if (m_parent == null)
			{
				m_parent = GoHelper.getGameObjectForMetagame();
				m_parent.name = WorldGridName;
			}
			return m_parent;
		}

		/// <summary>
		/// An item's object stands in the middle of the cells it covers.
		/// </summary>
		public bool Add(int x, int y, IGridItem item, GameObject instance)
		{
			var pos = new GridItemPos(x, y);
			if (instance == null || item == null || m_objects.ContainsKey(pos))
			{
				return false;
			}
			instance.name = String.Format("({0,4}, {1,4})\t {2}", x, y, instance.name);
			instance.transform.parent = GetParent().transform;
			instance.transform.localPosition = GridPosToWorldPos(pos) +
				new Vector3((item.Width - 1) * GridManager.CELL_SIZE / 2, 0, -(item.Height - 1) * GridManager.CELL_SIZE / 2);
			m_objects.Add(pos, instance);
			return true;
		}

		public GameObject GetAt(int x, int y)
		{
			GameObject go;
			return m_objects.TryGetValue(new GridItemPos(x, y), out go) ? go : null;
		}

		public void RemoveAt(int x, int y)
		{
			var pos = new GridItemPos(x, y);
			GameObject go;
			if (m_objects.TryGetValue(pos, out go))
			{
				TryDestroyOrReturnToPool(go);
				m_objects.Remove(pos);
			}
		}

		public void Clear()
		{
			foreach (GameObject go in m_objects.Values)
			{
				TryDestroyOrReturnToPool(go);
			}
			m_objects.Clear();
			ClearAvailablePositions();
			if (m_parent != null)
			{
				UnityEngine.Object.Destroy(m_parent);
				m_parent = null;
			}
		}

		#region available positions
		public bool AvailablePosVisible
		{
			get { return m_availablePosVisible; }
			set
			{
				m_availablePosVisible = value;
				if (m_availableParent != null)
				{
					m_availableParent.SetActive(value);
				}
			}
		}

		/// <summary>
		/// Puts a marker on each available position: a cell that completes a zone, one that
		/// advances a quest and one that breaks a pattern each have their own. The loaded
		/// metagame data is the setting's, so the markers are too.
		/// </summary>
		public void UpdateAvailablePositions(SharedTypes.SettingType settingType, AvailablePosInfo availablePosInfo)
		{
			ClearAvailablePositions();
			if (availablePosInfo == null)
			{
				return;
			}

			m_availableParent = GoHelper.getGameObjectForMetagame();
			m_availableParent.name = AvailablePosName;
			m_availableParent.transform.parent = GetParent().transform;
			m_availableParent.transform.localPosition = Vector3.zero;
			m_availableParent.SetActive(m_availablePosVisible);

			foreach (GridItemPos pos in availablePosInfo.Positions)
			{
				MetagameObjectType type = MetagameObjectType.BlockAvailablePos;
				if (availablePosInfo.IsOneStepToCloseZone(pos))
				{
					type = MetagameObjectType.BlockAvailablePosOneStep;
				}
				else if (availablePosInfo.IsQuestProgress(pos))
				{
					type = MetagameObjectType.BlockAvailableQuestProgress;
				}
				else if (availablePosInfo.BreaksPattern(pos))
				{
					type = MetagameObjectType.BlockAvailableBreaksPattern;
				}

				GameObject go;
				if (!MonoGridItem.TryToInstantiate(MetagameData.data.getPrefab(type), out go))
				{
					continue;
				}
				go.name = String.Format("({0,4}, {1,4})\t {2}", pos.X, pos.Y, type);
				go.transform.parent = m_availableParent.transform;
				go.transform.localPosition = GridPosToWorldPos(pos);
				m_availablePos.Add(pos, go);
			}
		}

		public GameObject GetAvailablePosAt(int x, int y)
		{
			GameObject go;
			return m_availablePos.TryGetValue(new GridItemPos(x, y), out go) ? go : null;
		}

		public void SetActive(bool isVisible, GridItemPos pos)
		{
			GameObject go = GetAvailablePosAt(pos.X, pos.Y);
			if (go != null)
			{
				go.SetActive(isVisible);
			}
		}

		private void ClearAvailablePositions()
		{
			foreach (GameObject go in m_availablePos.Values)
			{
				TryDestroyOrReturnToPool(go);
			}
			m_availablePos.Clear();
			if (m_availableParent != null)
			{
				UnityEngine.Object.Destroy(m_availableParent);
				m_availableParent = null;
			}
		}
		#endregion
	}
}
