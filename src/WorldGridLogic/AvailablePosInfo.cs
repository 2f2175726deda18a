using System.Collections.Generic;

using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// Where the active item may go: the positions, the rotation that fits the block at each,
	/// the zones a block there would complete and whether it would advance a quest.
	/// </summary>
	public class AvailablePosInfo
	{
		private readonly Dictionary<GridItemPos, List<ZoneInfoShort>> m_zones = new Dictionary<GridItemPos, List<ZoneInfoShort>>();
		private readonly Dictionary<GridItemPos, bool> m_questProgress = new Dictionary<GridItemPos, bool>();
		private readonly Dictionary<GridItemPos, BlockRotationType> m_rotations = new Dictionary<GridItemPos, BlockRotationType>();
		private readonly HashSet<GridItemPos> m_breaksPattern = new HashSet<GridItemPos>();

		public AvailablePosInfo()
		{
			Positions = new HashSet<GridItemPos>();
		}

		public HashSet<GridItemPos> Positions { get; private set; }

		public void AddPosition(GridItemPos pos, List<ZoneInfoShort> zones, bool questCanProgress)
		{
			Positions.Add(pos);
			m_zones[pos] = zones;
			m_questProgress[pos] = questCanProgress;
		}

		/// <summary>
		/// The first rotation given for a position is the one the block is turned to there.
		/// </summary>
		public void AddRotationType(GridItemPos pos, BlockRotationType rotation, bool breaksPattern)
		{
			if (m_rotations.ContainsKey(pos))
			{
				return;
			}
			m_rotations.Add(pos, rotation);
			if (breaksPattern)
			{
				m_breaksPattern.Add(pos);
			}
		}

		public BlockRotationType GetRotation(GridItemPos pos)
		{
			BlockRotationType rotation;
			return m_rotations.TryGetValue(pos, out rotation) ? rotation : BlockRotationType.NONE;
		}

		public bool IsOneStepToCloseZone(GridItemPos pos)
		{
			List<ZoneInfoShort> zones;
			return m_zones.TryGetValue(pos, out zones) && zones != null && zones.Count > 0;
		}

		public bool IsQuestProgress(GridItemPos pos)
		{
			bool progress;
			return m_questProgress.TryGetValue(pos, out progress) && progress;
		}

		public bool BreaksPattern(GridItemPos pos)
		{
			return m_breaksPattern.Contains(pos);
		}
	}
}
