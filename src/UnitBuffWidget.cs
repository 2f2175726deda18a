/*
 * Switches one stat indicator between hidden, buff (sprite and text) and debuff (sprite and text).
 * Only the chosen pair's GameObjects are active, and the mode field means they are toggled only
 * when the mode changes. The label is rewritten on every call.
 */
using UnityEngine;

public class UnitBuffWidget : MonoBehaviour {
	
	[SerializeField]
	private UISprite	m_buffSprite;
	[SerializeField]
	private UISprite	m_debuffSprite;
	
	[SerializeField]
	private BitmapMeshText	m_buffText;
	[SerializeField]
	private BitmapMeshText	m_debuffText;
	
	[SerializeField]
	private bool	m_textEnabled = true;
	
	enum Mode
	{
		None,
		Buff,
		Debuff
	}
	/// <summary>
	/// The pair currently shown. Repeated ShowBuff or ShowDebuff calls in the same mode only
	/// replace the text.
	/// </summary>
	private Mode	m_mode = Mode.None;
	
	/// <summary>
	/// m_textEnabled sets the text components' enabled flag, which is separate from the GameObject
	/// active state that ShowBuff and ShowDebuff change.
	/// </summary>
	private void Start()
	{
		m_buffText.enabled = m_textEnabled;
		m_debuffText.enabled = m_textEnabled;
	}
	
	public void HideAll()
	{
		SetBuffActive(false);
		SetDebuffActive(false);
		m_mode = Mode.None;
	}
	
	public void ShowBuff(string value)
	{
		if(m_mode != Mode.Buff)
		{
			SetDebuffActive(false);
			SetBuffActive(true);
			m_mode = Mode.Buff;
		}
		
		m_buffText.Text = value;
	}
	
	public void ShowDebuff(string value)
	{
		if(m_mode != Mode.Debuff)
		{
			SetBuffActive(false);
			SetDebuffActive(true);
			m_mode = Mode.Debuff;
		}
		
		m_debuffText.Text = value;
	}
	
	private void SetBuffActive(bool active)
	{
		m_buffSprite.gameObject.SetActive(active);
		m_buffText.gameObject.SetActive(active);
	}
	
	private void SetDebuffActive(bool active)
	{
		m_debuffSprite.gameObject.SetActive(active);
		m_debuffText.gameObject.SetActive(active);
	}
}
