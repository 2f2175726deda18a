/*
 * Serializable record that pairs one unit animation with a main and an additional effect, each
 * given by a prefab name, a time and a receiver flag. Unity fills the private fields through
 * SerializeField, and the properties read and write them directly with no checks. Clone copies the
 * animation, both times and both flags but leaves both prefab names empty.
 */
using UnityEngine;

using Veltelix.Battle;

[System.Serializable]
public class CoupledAnimations {

	[SerializeField]
	private UnitAnim m_animation;
	[SerializeField]
	private string m_addEffectPrefabName;
	[SerializeField]
	private string m_effectPrafabName;
	[SerializeField]
	private float m_effectTime;
	[SerializeField]
	private float m_addEffectTime;
	[SerializeField]
	private bool m_playReceiver;
	[SerializeField]
	private bool m_addPlayReceiver;

	/// <summary>
	/// Private, so code outside the class must supply every value through the full constructor.
	/// </summary>
	private CoupledAnimations() {

	}

	public CoupledAnimations(UnitAnim _anim, string _gObj, string _addGobj, float _time, float _addTime, bool _playReciever, bool _addPlayReceiver) {
		this.m_animation = _anim;
		this.m_effectPrafabName = _gObj;
		this.m_addEffectPrefabName = _addGobj;
		this.m_effectTime = _time;
		this.m_addEffectTime = _addTime;
		this.m_playReceiver = _playReciever;
		this.m_addPlayReceiver = _addPlayReceiver;
	}

	public UnitAnim animation {
		get{
			return m_animation;
		}
		set{
			m_animation = value;
		}
	}

	public string effectPrefabName{
		get{
			return m_effectPrafabName;
		}
		set {
			m_effectPrafabName = value;
		}
	}

	public string addEffectPrefabName{
		get { return m_addEffectPrefabName; }
		set{
			m_addEffectPrefabName = value;
		}
	}

	public float effectTime {
		get{ return m_effectTime; }
		set {
			m_effectTime = value;
		}
	}

	public float addEffectTime {
		get{ return m_addEffectTime; }
		set { 
			m_addEffectTime = value;
		}
	}

	public bool playReceiver {
		get{ return m_playReceiver; }
		set {
			m_playReceiver = value;
		}
	}

	public bool addPlayReceiver {
		get{ return m_addPlayReceiver; }
		set{
			m_addPlayReceiver = value;
		}
	}


	/// <summary>
	/// Both prefab names come back as string.Empty, so a clone plays no effect until names are
	/// assigned.
	/// </summary>
	public CoupledAnimations Clone() {
		return new CoupledAnimations (this.m_animation, string.Empty, string.Empty, 
		                              this.m_effectTime, this.m_addEffectTime, this.m_playReceiver, this.m_addPlayReceiver);
	}

}
