using System;
using ProtoBuf;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The deck: its smallest size and the creatures a new player starts with.
/// </summary>
[Serializable, ProtoContract]
public class UnitDeckParam : GameParamBase
{
    /// <summary>
    /// The collection never goes below this many creatures by selling or feeding.
    /// </summary>
    [SerializeField, ProtoMember(1)] private int _deckMinSize;
    [SerializeField, ProtoMember(2)] private List<SharedTypes.UnitAndLevel> _initialUnits = new List<SharedTypes.UnitAndLevel>();

    public int deckMinSize { get { return _deckMinSize; } }
    public ReadOnlyCollection<SharedTypes.UnitAndLevel> initialUnits { get { return _initialUnits.AsReadOnly(); } }

    public override void tryValidate()
    {
        clampL(ref _deckMinSize, 0);
        if (_initialUnits == null)
            _initialUnits = new List<SharedTypes.UnitAndLevel>();
    }
}
