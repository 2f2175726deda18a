/*
 * A confirmation dialog that shows a cost and a message built from the bonus experience. Its
 * upgrade and cancel buttons call the callbacks passed to SetContent.
 */
using UnityEngine;
using Veltelix.Common;

public class ExcellentFusionDialog : UIWindow
{
	
	[SerializeField] private UIButton2 m_upgradeButton;
	[SerializeField] private UIButton2 m_cancelButton;
	
	[SerializeField] private UILabel m_costLabel;
	
	
	[SerializeField] private UILabel m_messageLabel;
	public System.Action onUpgrade;
	public System.Action onCancel;
	/// <summary>
	/// Replaces both callbacks on each call. A null callback leaves its button doing nothing,
	/// because the click handlers check for null first.
	/// </summary>
	public void SetContent(int cost, System.Action _onUpgrade, System.Action _onCancel, int baseExp, int bonusExp)
	{
		m_costLabel.text = cost.ToString();
		
		onUpgrade = _onUpgrade;
		onCancel = _onCancel;
		m_messageLabel.text = TextStorage.ParseAndFormat("excellent_friends_help_key", new object[] { bonusExp });
	}
	
	protected override void onAwake()
	{
		getEventListener ( m_upgradeButton ).onClick += this.onUpgradeButtonClick;
		getEventListener ( m_cancelButton ).onClick += this.onCancelButtonClick;
	}
	
	void onUpgradeButtonClick (GameObject gObj)
	{
		if(onUpgrade!=null)onUpgrade();
	}
	
	void onCancelButtonClick(GameObject gObj)
	{
		if(onCancel!=null)onCancel();
	}
	
}
