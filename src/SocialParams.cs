using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Friends and Facebook.
/// </summary>
[Serializable, ProtoContract]
public class SocialParams : GameParamBase
{
    /// <summary>
    /// Gifts a player may send a day.
    /// </summary>
    [SerializeField, ProtoMember(1)] private int _maxGifts;
    /// <summary>
    /// The mission from which Facebook is offered.
    /// </summary>
    [SerializeField, ProtoMember(2)] private int _fbUnlockMissiionId;

    public int maxGifts { get { return _maxGifts; } }
    public int fbUnlockMissiionId { get { return _fbUnlockMissiionId; } }

    public override void tryValidate()
    {
        clampL(ref _maxGifts, 0);
    }
}
