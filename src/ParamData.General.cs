/*
 * EventParam holds lifetimes, four of which are raised to at least -1. ExpressionParam holds named
 * float values with a lookup by name and a text substitution over an expression string.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable, ProtoContract]
public class EventParam : GameParamBase
{
    [SerializeField, ProtoMember(1)] int _captureEventTTL;
    [SerializeField, ProtoMember(2)] int _giftTTL;
    [SerializeField, ProtoMember(3)] int _inviteTTL;
	[SerializeField, ProtoMember(4)] int _orderTTL;
    [SerializeField, ProtoMember(5)] int _frUpdateTTL;

    public int CaptureEventTTL { get { return _captureEventTTL; } }
    public int GiftTTL { get { return _giftTTL; } }
    public int InviteTTL { get { return _inviteTTL; } }
    public int OrderTTL { get { return _orderTTL; } }
    public int FrUpdateTTL { get { return _frUpdateTTL; } }

    public override void tryValidate()
    {
        // Any value below -1, such as -5, becomes -1 and adds one to errorCount. _frUpdateTTL is
        // not clamped.
        clampL(ref _captureEventTTL, -1);
        clampL(ref _giftTTL, -1);
        clampL(ref _inviteTTL, -1);
        clampL(ref _orderTTL, -1);
    }
}

[Serializable, ProtoContract]
public class ExpressionParam : GameParamBase
{
	/// <summary>
	/// A linear search in list order, so the first matching key wins if a key appears twice. When
	/// no key matches, value is 0 and the method returns false.
	/// </summary>
	public bool TryGetValue(string parameter, out float value)
	{
		for(int i = 0; i < m_floatParams.Count; i++)
		{
			if(m_floatParams[i].Key == parameter)
			{
				value = m_floatParams[i].Value;
				return true;
			}
		}
		value = 0f;
		return false;
	}

	[Serializable, ProtoContract]
	public class FloatParam
	{
		[SerializeField, ProtoMember(1)] private string m_key = "[no_name]";
		[SerializeField, ProtoMember(2)] private float m_value = 0f;
		public string Key { get { return m_key; } }
		public float Value { get { return m_value; } }
	}

	[SerializeField, ProtoMember(1)] private List<FloatParam> m_floatParams = new List<FloatParam>();
	[SerializeField, ProtoMember(2)] private float m_brokenPassiveAbilityResultModifier = 0.9f;
	public float BrokenPassiveAbilityResultModifier { get { return m_brokenPassiveAbilityResultModifier; } }

	/// <summary>
	/// Every occurrence of every key is replaced with "1", whatever the stored value. Keys are
	/// replaced in list order, so for keys "hp" then "hpMax", the text "hpMax*2" becomes "1Max*2".
	/// </summary>
	public string ReplaceParams(string expression)
	{
		foreach(var param in m_floatParams)
			expression = expression.Replace(param.Key, "1");
		return expression;
	}

	public override void tryValidate() {}
}
