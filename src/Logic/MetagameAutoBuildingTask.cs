/*
 * Runs an automatic building sequence as a single-instance task. On its first step it picks zones
 * of blocks that fit the player's gold and the room left in the mission, and builds a camera path
 * through the zone centres. It then places the blocks one per step and pays the placement cost for
 * each. The state machine in handleTask goes from BuildingLogic through NextArea, PlaceBlocks and
 * CloseArea to Finished, and canHandle counts down the delay that each step sets. stop only sets a
 * cancel flag, so camera and UI cleanup still runs in Finished.
 */
using System.Collections.Generic;
using Ether.Events;
using UnityEngine;
using WorldGrid;
using WorldGridLogic;
using WorldGridSharedTypes;

namespace Logic
{

	public class MetagameAutoBuildingTask : AdventureTask
	{
		#region enums

		public enum State
		{
			BuildingLogic,
			NextArea,
			PlaceBlocks,
			CloseArea,
			Finished
		}

		public enum Area
		{
			Area_1,
			Area_2,
			Area_3
		}

		#endregion

		#region properties

		public override bool isExecuting { get; set; }

		public State state { get; protected set; }

		public AutoBuilding autoBuilder { get; protected set; }

		public float delay { get; protected set; }

		public List<Vector3> cameraPath { get; protected set; }

		public IEnumerator<AutoBuilding.Result> areaIterator { get; protected set; }

		public IEnumerator<KeyValuePair<GridItemPos, WorldBlock>> blockIterator { get; protected set; }

		#endregion

		#region methods

		/// <summary>
		/// Private, so instances come only from start, which keeps at most one live task in
		/// _instance.
		/// </summary>
		private MetagameAutoBuildingTask()
		{
			state = State.BuildingLogic;
		}

		#endregion

		#region static methods

		/// <summary>
		/// Does nothing while an instance exists that is not being removed. Otherwise it replaces
		/// _instance and queues the new task.
		/// </summary>
		public static void start()
		{
			if (isActive())
			{
				return;
			}

			_instance = new MetagameAutoBuildingTask();
			GameCore.Session.TaskManager.addTask(_instance);
		}

		public static bool isActive()
		{
			return _instance != null && !_instance.isRemoving;
		}

		/// <summary>
		/// Cancelling is cooperative: the task runs until NextArea or PlaceBlocks sees the flag and
		/// switches to Finished.
		/// </summary>
		public static void stop()
		{
			if (_instance != null && !_instance.isRemoving)
			{
				_instance._cancelled = true;
			}
		}

		#endregion

		#region LogicTask implementation

		public override string getDebug()
		{
			return base.getDebug() + ", state = " + state + ", delay = " + delay;
		}

		public override bool canHandle()
		{
			if (!base.canHandle())
			{
				return false;
			}

			// Counts the delay down by frame time, so a step that sets delay to 0.5 holds the task
			// back for about half a second of frames.
			delay -= Time.deltaTime;
			return delay <= 0;
		}

		private void _calculateAreas()
		{
			autoBuilder = MetagameLocation.GetAutoBuilder();
			List<AutoBuilding.Result> areas = new List<AutoBuilding.Result>();

			int cost = (int)UserData.Stats.BlockPlaceCost.getFirstNonZeroValue();
			// Affordable blocks, capped by the room left in the mission; a cost of zero or less
			// removes the gold limit. For example, 100 gold at cost 10 with 7 slots left gives
			// min(10, 7) = 7.
			int blocksToUse = Mathf.Min(cost <= 0 ? int.MaxValue : UserData.Stats.Gold / cost, UserData.MissionMaxSize - UserData.MissionCurrSize);
			int numOfZones = GameParamStorage.mgAutoBuild.blocksToNumOfZones.evaluateAndRoundToInt(blocksToUse);

			while (numOfZones > 0)
			{
				// Each zone asks for an even share of the blocks that remain. With 7 blocks and 3
				// zones it asks for 2, then for (7 − placed) / 2, so the remainder from integer
				// division goes to later zones. A null result skips that zone and leaves
				// blocksToUse unchanged.
				int parts = blocksToUse / numOfZones;
				AutoBuilding.Result res = autoBuilder.Next(AutoBuilding.AutoBuildType.BlocksToUse, parts, int.MaxValue, true);

				numOfZones--;

				if (res == null)
				{
					continue;
				}

				blocksToUse -= res.count;

				areas.Add(res);
				// cameraPath already holds the screen anchor point, so area centres follow it in
				// build order.
				cameraPath.Add(res.worldCenter);
			}

			areaIterator = areas.GetEnumerator();
		}

		private float _getAutoBuildingDuration()
		{
			return GameParamStorage.mgAutoBuildParam.autoBuildCameraDurationBeforeAutoBuild +
				   GameParamStorage.mgAutoBuildParam.autoBuildCameraAddDuration +
				   GameParamStorage.mgAutoBuildParam.autoBuildDelayBeforeClosing;
		}

		/// <summary>
		/// Returning true ends the task; returning false keeps it queued until the delay runs out
		/// again.
		/// </summary>
		public override bool handleTask()
		{
			switch (state)
			{
			case State.BuildingLogic:
				EoUIRoot.get<ColliderWindow>().show();
				EoUIRoot.fireUpdateEvent();
				// The anchor point must be the first path entry before _calculateAreas appends the
				// area centres.
				Vector3 pos = MetagameGui.MainCamera.GetWorldPosAtScreenPos(GameParamStorage.mgAutoBuildParam.autoBuildZoneScreenPosition);
				cameraPath = new List<Vector3>();
				cameraPath.Add(pos);
				_calculateAreas();

				cameraAnimation.enabled = true;
				cameraAnimation.MoveAlongPath(EoCameraAutoBuilding.PathType.AutoBuilding, cameraPath.ToArray(), GameParamStorage.mgAutoBuildParam.autoBuildZoneScreenPosition);

				state = State.NextArea;
				break;

			case State.NextArea:
				if (!_cancelled && areaIterator.MoveNext())
				{
					state = State.PlaceBlocks;
					delay = GameParamStorage.mgAutoBuildParam.autoBuildCameraDurationBeforeAutoBuild;
					blockIterator = areaIterator.Current.blocks.GetEnumerator();
					// The first area plays the segment that is already current; later areas
					// advance the path first.
					if (!_firstArea)
					{
						cameraAnimation.PathNextSegment();
					}
					_firstArea = false;
					cameraAnimation.PlayCurrentSegment(_getAutoBuildingDuration());
					// Outline updates and zone closing stay off while blocks go down. CloseArea or
					// Finished turns them back on.
					MetagameLocation.SetOutlineUpdated(false);
					MetagameLocation.SetZonesClosable(false);
				}
				else
				{
					state = State.Finished;
					MetagameLocation.SetOutlineUpdated(true);
					MetagameLocation.InvalidateOutline();
				}
				break;

			case State.PlaceBlocks:
				if (_cancelled)
				{
					state = State.Finished;
					break;
				}
				if (blockIterator.MoveNext())
				{
					KeyValuePair<GridItemPos, WorldBlock> kvp = blockIterator.Current;

					delay = GameParamStorage.mgAutoBuildParam.autoBuildBlockDelay;
					MetagameLocation.AddWorldBlock(kvp.Key.X, kvp.Key.Y, kvp.Value, AddGridItemCause.Auto);
					MetagameLocation.PlayAutoBuildingEffect(kvp.Key.X, kvp.Key.Y);

					GameCore.Session.globalEventSystem.dispatch(new BlockPlacedEventData(GridItemType.WORLD_BLOCK, kvp.Key.X, kvp.Key.Y));

					// Each block is paid for right after it is placed, so a run cancelled midway
					// has charged only for the blocks placed so far.
					UserData.Stats.BlockPlaceCost.tryAndPay();
				}
				else
				{
					delay = GameParamStorage.mgAutoBuildParam.autoBuildDelayBeforeClosing;
					state = State.CloseArea;
				}
				break;

			case State.CloseArea:
				MetagameLocation.SetOutlineUpdated(true);
				MetagameLocation.InvalidateOutline();
				MetagameLocation.SetZonesClosable(true);
				// Ends early once the mission is complete, even if areas remain in the iterator.
				if (UserData.IsCurrentMissionCompleted)
				{
					state = State.Finished;
					delay = 0;
				}
				else
				{
					state = State.NextArea;
					delay = GameParamStorage.mgAutoBuildParam.autoBuildDelayBetweenZones;
				}
				break;

			// Gives camera control back and unlocks the camera, then returns true to end the task.
			case State.Finished:
				EoUIRoot.get<ColliderWindow>().hide();
				cameraAnimation.enabled = false;
				cameraAnimation.GetComponent<EoCameraMetagameSpring>().enabled = true;
				cameraAnimation.GetComponent<EoCamera>().isLocked = false;
				MetagameLocation.CheckMissionComplete = true;
				MetagameLocation.SetOutlineUpdated(true);
				MetagameLocation.SetZonesClosable(true);
				return true;

			default:
				return true;
			}

			return false;
		}

		public override void removeTask()
		{
			base.removeTask();

			// Send event about finished auto building
			EoUIRoot.fireEvent(EoUIRoot.EVT_AUTO_BUILDING_DONE);
		}

		#endregion

		#region instance data
		private static MetagameAutoBuildingTask _instance;
		private bool _cancelled;
		private EoCameraAutoBuilding _cameraAnimation;
		private bool _firstArea = true;

		/// <summary>
		/// Fetched lazily. If the main camera has no such component, one is added. Unity's boolean
		/// check also re-fetches the component after it has been destroyed.
		/// </summary>
		protected EoCameraAutoBuilding cameraAnimation
		{
			get
			{
				if (!_cameraAnimation)
				{
					_cameraAnimation = MetagameGui.MainCamera.GetComponent<EoCameraAutoBuilding>();
					if (!_cameraAnimation)
					{
						_cameraAnimation = MetagameGui.MainCamera.gameObject.AddComponent<EoCameraAutoBuilding>();
					}
				}
				return _cameraAnimation;
			}
		}

		#endregion
	}
}
