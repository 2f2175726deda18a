/*
 * Serializable description of one planned glyph: its race, side, round and optional lane position,
 * plus runtime flags. The nullable UnitPos is kept in an int, where -1 means none, and that int is
 * what gets serialized. The random flags come only from serialized data and are resolved once by
 * DefineRandoms. GlyphSystem sets Pos and Spawned as it places glyphs.
 */
using System;
using ProtoBuf;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	/// <summary>
	/// protobuf-net builds instances without running the constructor, so Spawned and Generated keep
	/// their default values after deserialization.
	/// </summary>
	[ProtoContract(SkipConstructor = true)]
	[Serializable]
	public class GlyphSpawnInfo
	{
		[SerializeField]
		[ProtoMember(1)]
		private UnitRace m_race;

		[SerializeField]
		[ProtoMember(2)]
		private UnitSide m_side;

		[SerializeField]
		[ProtoMember(3)]
		private int m_round = 1;

		[SerializeField]
		[ProtoMember(4)]
		private int m_position = -1;

		[SerializeField]
		[ProtoMember(5)]
		private bool m_randomRace;

		[SerializeField]
		[ProtoMember(6)]
		private bool m_randomPos;

		public GlyphSpawnInfo(UnitRace race, UnitSide side, UnitPos? position, int roundNumber, bool generated = true)
		{
			m_race = race;
			m_side = side;

			m_round = roundNumber;
			Spawned = false;
			Generated = generated;

			Pos = position;
		}

		public UnitRace Race
		{
			get { return m_race; }
		}

		public UnitSide Side
		{
			get { return m_side; }
		}

		public int RoundNumber
		{
			get { return m_round; }
		}

		public bool Generated { get; private set; }

		public bool Spawned { get; set; }

		public UnitPos? Pos
		{
			// Maps 0, 1 and 2 to Left, Center and Right; any other stored value, including -1,
			// reads as null.
			get
			{
				if (m_position == 0)
					return UnitPos.Left;
				if (m_position == 1)
					return UnitPos.Center;
				if (m_position == 2)
					return UnitPos.Right;

				return null;
			}

			set
			{
				// Setting null or an unlisted UnitPos stores -1.
				if (value != null)
				{
					switch (value.Value)
					{
						case UnitPos.Left:
							m_position = 0;
							return;

						case UnitPos.Center:
							m_position = 1;
							return;

						case UnitPos.Right:
							m_position = 2;
							return;
					}
				}

				m_position = -1;
			}
		}

		public void ToNextRound()
		{
			// Moves the entry to the following round; GlyphSystem spawns only entries whose
			// RoundNumber equals the current round.
			m_round += 1;
		}

		public GlyphSpawnInfo Clone()
		{
			// The position is copied through Pos, so a stored value outside 0..2 becomes -1 in the
			// copy.
			var glyph = new GlyphSpawnInfo(Race, Side, Pos, RoundNumber, Generated);
			glyph.Spawned = Spawned;
			glyph.m_randomRace = m_randomRace;
			glyph.m_randomPos = m_randomPos;

			return glyph;
		}

		public void DefineRandoms()
		{
			// Picks one of the three races, and a position of 0..2, with UnityEngine.Random.Range
			// (upper bound exclusive). It then clears the flags, so a second call changes nothing.
			if (m_randomRace)
			{
				switch (UnityEngine.Random.Range(0, 3))
				{
					case 0:
						m_race = UnitRace.Chaot;
						break;

					case 1:
						m_race = UnitRace.Kinet;
						break;

					case 2:
						m_race = UnitRace.Vital;
						break;
				}

				m_randomRace = false;
			}

			if (m_randomPos)
			{
				m_position = UnityEngine.Random.Range(0, 3);
				m_randomPos = false;
			}
		}

		public void EditorOnGui(bool validRound)
		{
		}
	}
}
