/*
 * Shows a unit's attack, defence, accuracy and dodge modifiers as signed percentages, one
 * UnitBuffWidget for each stat. Zero hides a stat's widget, a positive value shows the buff side,
 * and a negative value shows the debuff side.
 */
using UnityEngine;

public class UnitBuffPanel : MonoBehaviour {

	[SerializeField]
	private UnitBuffWidget	m_attack;
	[SerializeField]
	private UnitBuffWidget	m_defence;
	
	[SerializeField]
	private UnitBuffWidget	m_accuracy;
	[SerializeField]
	private UnitBuffWidget	m_dodge;
	
	private void Awake()
	{
	
	}

    public void Hide()
    {
        m_attack.HideAll();
        m_defence.HideAll();
        m_accuracy.HideAll();
        m_dodge.HideAll();
    }
	
	/// <summary>
	/// Negative ints already print their minus sign, so only positives get "+". Example: 15 gives
	/// "+15%" and -10 gives "-10%".
	/// </summary>
	public void OnAttackBonusChange(int valueInPercents)
	{
		if(valueInPercents == 0)
			m_attack.HideAll();
		else if(valueInPercents > 0)
			m_attack.ShowBuff("+"+valueInPercents+"%");
		else
			m_attack.ShowDebuff(valueInPercents.ToString()+"%");
	}
	
	public void OnDefenceBonusChange(int value)
	{
		if(value == 0)
			m_defence.HideAll();
		else if(value > 0)
			m_defence.ShowBuff("+"+value+"%");
		else
			m_defence.ShowDebuff(value+"%");
	}
	
	public void OnAccuracyBonusChange(int value)
	{
		if(value == 0)
			m_accuracy.HideAll();
		else if(value > 0)
			m_accuracy.ShowBuff("+"+value+"%");
		else
			m_accuracy.ShowDebuff(value+"%");
	}
	
	public void OnDodgeBonusChange(int value)
	{
		if(value == 0)
			m_dodge.HideAll();
		else if(value > 0)
			m_dodge.ShowBuff("+"+value+"%");
		else
			m_dodge.ShowDebuff(value+"%");
	}
}
