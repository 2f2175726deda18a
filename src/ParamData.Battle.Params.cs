/*
 * Battle parameter blocks serialized by Unity and protobuf. Resurrection costs are raised to at
 * least zero, and the post-resurrection health fraction is kept between 0 and 1. The rating block
 * clamps only its four Elo values to at least zero, and the PvP arena price is not checked.
 */
using ProtoBuf;
using System;
using UnityEngine;

[Serializable, ProtoContract]
public class BattleResurrectionParam : GameParamBase
{
    [SerializeField, ProtoMember(1)] private int _resurrectionCost; //!< Resurrection cost
    [SerializeField, ProtoMember(2)] private int _healCost; //!< One unit heal cost
    /// <summary>
    /// The default of 0.5 applies when no value is set, and tryValidate holds the value to the
    /// range 0 to 1.
    /// </summary>
    [SerializeField, ProtoMember(3)] private float _healthAfterResurrection = 0.5f; //!< Health of resurrected hero

    public int resurrectionCost { get { return _resurrectionCost; } }
    public int healCost { get { return _healCost; } }
    public float healthAfterResurrection { get { return _healthAfterResurrection; } }

    public override void tryValidate()
    {
        // Negative costs become 0, and zero itself is allowed.
        clampL(ref _resurrectionCost, 0);
        clampL(ref _healCost, 0);
        // For example, 1.3 becomes 1.0 and -0.2 becomes 0.0, and each change adds one to
        // errorCount.
        clamp(ref _healthAfterResurrection, 0.0f, 1.0f);
    }
}

[Serializable, ProtoContract]
public class BattleRatingParam : GameParamBase
{
    [SerializeField, ProtoMember(1)] private double _eloIncKValue;
    [SerializeField, ProtoMember(2)] private double _eloDecKValue;
    [SerializeField, ProtoMember(3)] private int _eloMatchMakingDelta;
    [SerializeField, ProtoMember(4)] private int _eloNhRadius;
    [SerializeField, ProtoMember(5)] private int _thresholdVeryEasyBattle;
    [SerializeField, ProtoMember(6)] private int _thresholdEasyBattle;
    [SerializeField, ProtoMember(7)] private int _thresholdHardBattle;
    [SerializeField, ProtoMember(8)] private int _thresholdVeryHardBattle;
    [SerializeField, ProtoMember(9)] private int _friendProbability;
    [SerializeField, ProtoMember(10)] private int _onlineFriendProbability;
    [SerializeField, ProtoMember(11)] private int _onlineTimeout;
    /// <summary>
    /// The default of 10 applies only when no value is set. tryValidate does not bound it.
    /// </summary>
    [SerializeField, ProtoMember(12)] private int _historyLength = 10;

    public double eloIncKValue { get { return _eloIncKValue; } }
    public double eloDecKValue { get { return _eloDecKValue; } }
    public int eloMatchMakingDelta { get { return _eloMatchMakingDelta; } }
    public int eloNhRadius { get { return _eloNhRadius; } }
    public int thresholdVeryEasyBattle { get { return _thresholdVeryEasyBattle; } }
    public int thresholdEasyBattle { get { return _thresholdEasyBattle; } }
    public int thresholdHardBattle { get { return _thresholdHardBattle; } }
    public int thresholdVeryHardBattle { get { return _thresholdVeryHardBattle; } }
    public int friendProbability { get { return _friendProbability; } }
    public int onlineFriendProbability { get { return _onlineFriendProbability; } }
    public int onlineTimeout { get { return _onlineTimeout; } }
    public int historyLength { get { return _historyLength; } }

    /// <summary>
    /// Only the two K values, the matchmaking delta and the radius are clamped. Thresholds,
    /// probabilities, timeout and history length pass through unchanged.
    /// </summary>
    public override void tryValidate()
    {
        // The literal 0 converts to double, which selects the double overload.
        clampL(ref _eloIncKValue, 0);
        clampL(ref _eloDecKValue, 0);
        clampL(ref _eloMatchMakingDelta, 0);
        clampL(ref _eloNhRadius, 0);
    }
}

[Serializable, ProtoContract]
public class BattlePvPArenaParam : GameParamBase
{
    /// <summary>
    /// Created at construction, so the price is not null unless serialization replaces it.
    /// </summary>
    [SerializeField, ProtoMember(1)] private SharedTypes.ComplexPrice _heroAbilityPrice = new SharedTypes.ComplexPrice();

    public SharedTypes.ComplexPrice heroAbilityPrice { get { return _heroAbilityPrice; } }

    public override void tryValidate()
    {
    }
}
