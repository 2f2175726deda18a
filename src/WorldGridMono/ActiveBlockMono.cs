using System;
using System.Collections;

using UnityEngine;

using Data;
using WorldGridLogic;
using WorldGridSharedTypes;

namespace WorldGridMono
{
	/// <summary>
	/// The scene side of the active block: the block shown in the HUD and its phantom on the
	/// grid. A press on the phantom's cell drags the phantom over the available positions; the
	/// release raises ACTIVE_BLOCK_PLACE_ON_GRID with the cell ("x", "y"). Showing or hiding the
	/// phantom raises ACTIVE_BLOCK_PHANTOM_VISIBLE ("flag").
	/// </summary>
	public class ActiveBlockMono
	{
		public enum LogicState
		{
			// The block can be placed.
			NORMAL,
			// The block was placed; nothing more happens until the next block is set.
			PLACED,
		}

		private readonly EventSystem m_events = new EventSystem();
		private IGridItem m_item;
		private GameObject m_hudBlock;
		private MetagameHUDBlockController m_hudController;
		private WorldBlockPhantomController m_phantom;
		private GameObject m_phantomHolder;
		private bool m_visible = true;

		public IEventSystem EventSystem { get { return m_events; } }

		/// <summary>
		/// Tells whether the active block may go on a cell.
		/// </summary>
		public Func<GridItemPos, bool> IsPosAvailable { get; set; }

		public bool IsDragged { get; private set; }
		public bool Enabled { get; set; }
		public LogicState State { get; private set; }
		public bool HasValue { get { return m_item != null && m_hudBlock != null; } }

		public bool Visible
		{
			get { return m_visible && HasValue; }
			set
			{
				m_visible = value;
				if (m_hudController != null)
				{
					m_hudController.gameObject.SetActive(value);
				}
			}
		}

		public ActiveBlockMono()
		{
			Enabled = true;
		}

		/// <summary>
		/// Shows a new block in the HUD; a repicked one pops up.
		/// </summary>
		public void SetBlock(IGridItem item, bool isRepick)
		{
			HideWorldBlock();
			GridManagerMono.TryDestroyOrReturnToPool(m_hudBlock);
			m_item = item;
			m_hudBlock = CreateBlockObject(item);
			State = LogicState.NORMAL;
			if (m_hudBlock == null)
			{
				return;
			}

			if (m_hudController == null)
			{
				MetagameHUDBlockController prefab = MetagameData.data.getHUDBlock();
				if (prefab != null)
				{
					m_hudController = (MetagameHUDBlockController)UnityEngine.Object.Instantiate(prefab);
					EoUIRoot.get<MetagamePanel>().setBlockController(m_hudController);
					m_hudController.gameObject.SetActive(m_visible);
				}
			}
			if (m_hudController != null)
			{
				m_hudController.setWorldBlock(m_hudBlock);
				if (isRepick)
				{
					m_hudController.playScaleUp();
				}
			}
		}

		/// <summary>
		/// Turns the shown block; false while there is none.
		/// </summary>
		public bool Rotate(BlockRotationType rotation)
		{
			if (m_hudBlock == null)
			{
				return false;
			}
			m_hudBlock.transform.Rotate(Vector3.up, (float)rotation);
			return true;
		}

		/// <summary>
		/// Shows where the block will go. A block that completes a zone shows the phantom of the
		/// last block of a zone.
		/// </summary>
		public void SetStaticPhantom(GridItemPos pos, bool isOneStep)
		{
			HideWorldBlock();
			if (m_item == null)
			{
				return;
			}
			GameObject prefab = isOneStep ? EtherWorldCore.GetLastBlockPhantomPrefab() : EtherWorldCore.GetPhantomPrefab();
			GameObject go;
			if (!MonoGridItem.TryToInstantiate(prefab, out go))
			{
				return;
			}
			m_phantom = go.GetComponent<WorldBlockPhantomController>();
			if (m_phantom == null)
			{
				GridManagerMono.TryDestroyOrReturnToPool(go);
				return;
			}

			m_phantomHolder = new GameObject("PhantomPosition");
			// The phantom stands under the island, so that it moves with it.
			GameObject island = GameObject.Find(GridManagerMono.WorldGridName);
			Transform parent = island != null ? island.transform : null;
			m_phantomHolder.transform.parent = parent;
			m_phantomHolder.transform.localPosition = GridManagerMono.GridPosToWorldPos(pos);
			go.transform.parent = parent;
			go.transform.localPosition = GridManagerMono.GridPosToWorldPos(pos);

			m_phantom.create(pos, m_item, m_phantomHolder);
			m_phantom.playAppear();
			m_events.Invoke(GameEventType.ACTIVE_BLOCK_PHANTOM_VISIBLE, new Hashtable { { "flag", true } });
		}

		public void HideWorldBlock()
		{
			IsDragged = false;
			if (m_phantom != null)
			{
				m_phantom.playDissapearAndDestroy();
				m_phantom = null;
				m_events.Invoke(GameEventType.ACTIVE_BLOCK_PHANTOM_VISIBLE, new Hashtable { { "flag", false } });
			}
			if (m_phantomHolder != null)
			{
				UnityEngine.Object.Destroy(m_phantomHolder);
				m_phantomHolder = null;
			}
		}

		/// <summary>
		/// The phantom turns into the placed block, and the block leaves the HUD.
		/// </summary>
		public void PlaceWorldBlock()
		{
			IsDragged = false;
			if (m_phantom != null)
			{
				m_phantom.playApplyAndDestroy();
				m_phantom = null;
			}
			if (m_phantomHolder != null)
			{
				UnityEngine.Object.Destroy(m_phantomHolder);
				m_phantomHolder = null;
			}
			GridManagerMono.TryDestroyOrReturnToPool(m_hudBlock);
			m_hudBlock = null;
			State = LogicState.PLACED;
		}

		public void Update()
		{
			if (!Enabled || !Visible || State != LogicState.NORMAL || m_phantom == null || !m_phantom.Pos.HasValue)
			{
				return;
			}

			GridItemPos cursorPos = GridManagerMono.WorldPosToGridPos(GridManagerMono.GetPosUnderCursor());
			if (!IsDragged && Input.GetMouseButtonDown(0) && cursorPos == m_phantom.Pos.Value)
			{
				IsDragged = true;
			}
			if (!IsDragged)
			{
				return;
			}

			if (Input.GetMouseButtonUp(0))
			{
				IsDragged = false;
				m_events.Invoke(GameEventType.ACTIVE_BLOCK_PLACE_ON_GRID, new Hashtable { { "x", cursorPos.X }, { "y", cursorPos.Y } });
			}
			else if (cursorPos != m_phantom.Pos.Value && IsPosAvailable != null && IsPosAvailable(cursorPos))
			{
				m_phantom.playMovedAndDestroy();
				m_phantom = null;
				SetStaticPhantom(cursorPos, false);
				IsDragged = m_phantom != null;
			}
		}

		public void OnShutdown()
		{
			HideWorldBlock();
			GridManagerMono.TryDestroyOrReturnToPool(m_hudBlock);
			m_hudBlock = null;
			m_item = null;
			if (m_hudController != null)
			{
				UnityEngine.Object.Destroy(m_hudController.gameObject);
				m_hudController = null;
			}
		}

		private static GameObject CreateBlockObject(IGridItem item)
		{
			if (item == null)
			{
				return null;
			}
			switch (item.ItemType)
			{
				case GridItemType.WORLD_BLOCK:
					return WorldBlockMono.Create((WorldBlock)item);
				case GridItemType.JOKER_BLOCK:
					return JokerBlockMono.Create(((JokerBlock)item).Type);
				default:
					Debug.LogWarning(string.Format("Case for {0} not implemented", item.ItemType));
					return null;
			}
		}
	}
}
