/*
 * Protobuf- and Unity-serializable record of gem positions in three lists, labelled top, mid and
 * bottom, together with a unit rarity and race.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Veltelix.Battle;

using ProtoBuf;

[Serializable, ProtoContract]
public class GemPosition
{    
    /// <summary>
    /// Protobuf reads and writes fields by their ProtoMember number, not by declaration order. The
    /// mid and bottom lists use tags 4 and 5 after rarity and race, so renumbering any field
    /// changes how stored data is read.
    /// </summary>
    [SerializeField, ProtoMember(1)] private List<BoosterRingBehaviour.GemPositions> m_gemTopPositions = new List<BoosterRingBehaviour.GemPositions>();
    [SerializeField, ProtoMember(2)] private UnitRarity m_unitRarity;
	[SerializeField, ProtoMember(3)] private Veltelix.BattleLogic.UnitRace m_unitRace;
	[SerializeField, ProtoMember(4)] private List<BoosterRingBehaviour.GemPositions> m_gemMidPositions = new List<BoosterRingBehaviour.GemPositions>();
	[SerializeField, ProtoMember(5)] private List<BoosterRingBehaviour.GemPositions> m_gemBottomPositions = new List<BoosterRingBehaviour.GemPositions>();

	/// <summary>
	/// These getters return the stored list instances themselves, so callers edit the lists in
	/// place. Only rarity and race have setters.
	/// </summary>
	public List<BoosterRingBehaviour.GemPositions> gemTopPositions { get { return m_gemTopPositions; } }
	public List<BoosterRingBehaviour.GemPositions> gemMidPositions { get { return m_gemMidPositions; } }
	public List<BoosterRingBehaviour.GemPositions> gemBottomPositions { get { return m_gemBottomPositions; } }

    public UnitRarity unitRarity
    {
        get { return m_unitRarity; }
        set { m_unitRarity = value; }
    }
	public Veltelix.BattleLogic.UnitRace unitRace
	{
		get { return m_unitRace; }
		set { m_unitRace = value; }
	}
}
