/*
 * Leaderboard data: a ranked entry with position, scores, army and avatar, and a smaller record of
 * name, army and avatar per client.
 */
using System.Collections.Generic;
using static Spark;

namespace SharedTypes
{
	/// <summary>
	/// Member tags here are numbered from 0.
	/// </summary>
	public class LeaderboardRecord
	{
		[Member(0)]
		public uint clientId { get; set; }

		[Member(1)]
		public string playerName { get; set; }

		[Member(2)]
		public int position { get; set; }
		
		[Member(3)]
		public int scores { get; set; }
		
		[Member(4)]
		public List<UnitInstance> army { get; set; }

		[Member(5)]
		public string avatar { get; set; }
	}

	/// <summary>
	/// Member tags here are numbered from 1, and unlike LeaderboardRecord it carries no position or
	/// scores.
	/// </summary>
	public class NameAndArmy
	{
		[Member(1)]
		public uint clientId { get; set; }

		[Member(2)]
		public string name { get; set; }

		[Member(3)]
		public List<UnitInstance> army { get; set; }

		[Member(4)]
		public string avatar { get; set; }
	}
}
