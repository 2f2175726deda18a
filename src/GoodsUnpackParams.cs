/*
 * Inspector-set tuning for the goods-collect scale animation and the unit bubble scale, plus a
 * table of booster icon names turned into resource paths. tryValidate applies no checks.
 */
using System;
using Veltelix.Battle;
using UnityEngine;

[Serializable]
public class GoodsUnpackParams : GameParamBase
{
	[SerializeField] private float m_goodsCollectScaleTime = 0.500f;
	[SerializeField] private AnimationCurve m_goodsCollectScaleEaseType = TgTween.EaseType.Linear;
	[SerializeField] private float m_unitBubbleScale = 0.2f;

	/// <summary>
	/// The array gets one slot per BoosterSkinType value, sized from the enum's value count when
	/// the object is created.
	/// </summary>
	[SerializeField] private string[] m_boosterIcons = new string[Enum.GetValues(typeof(SharedTypes.BoosterSkinType)).Length];

	public float GoodsCollectScaleTime { get { return m_goodsCollectScaleTime; } }
	public AnimationCurve GoodsCollectScaleEaseType { get { return m_goodsCollectScaleEaseType; } }
	public float UnitBubbleScale { get { return m_unitBubbleScale; } }

	public string GetBoosterIconPath(SharedTypes.BoosterSkinType skinType)
	{
		// The enum's integer value is used as the index. For a value of 2 the result is
		// "prefabs/boosters/" followed by entry 2. A value at or beyond the array length throws
		// IndexOutOfRangeException.
		return string.Format("prefabs/boosters/{0}", m_boosterIcons[(int)skinType]);
	}

	public override void tryValidate() { }

	/// <summary>
	/// Asset references set in the inspector and read-only from code.
	/// </summary>
	[Serializable]
	public class ResourceSettings
	{
		[SerializeField] private Texture2D m_icon;
		[SerializeField] private GameObject m_particles;
		[SerializeField] private GameObject m_collectEffect;

		public Texture2D Icon { get { return m_icon; } }
		public GameObject Particles { get { return m_particles; } }
		public GameObject CollectEffect { get { return m_collectEffect; } }
	}
}
