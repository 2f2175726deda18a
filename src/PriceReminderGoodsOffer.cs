/*
 * Extends the price display for goods offers with a bitmap quantity and a separate label that
 * shows either a real-money price or the localized buy text.
 */
using UnityEngine;

public class PriceReminderGoodsOffer : PriceReminder
{
	[SerializeField]
	private BitmapMeshText m_quantityBitmapMeshText;
	[SerializeField]
	private UILabel m_realMoneyCostLabel;
	[SerializeField]
	private GameObject m_gameCurrencyObject;
	public override void SetContent(SharedTypes.UserResource resource, string cost, int quantity)
	{
		base.SetContent(resource, cost, quantity);
		this.m_quantityBitmapMeshText.Text = quantity.ToString();
		// For real money, the cost goes on the dedicated label and the in-game currency group is
		// hidden. Any other resource shows the buy text and that group.
		if (resource == SharedTypes.UserResource.REAL_MONEY)
		{
			this.m_realMoneyCostLabel.text = cost;
			this.m_gameCurrencyObject.SetActive(false);
		}
		else
		{
			this.m_realMoneyCostLabel.text = Veltelix.Common.TextStorage.GetText("buy_key");
			this.m_gameCurrencyObject.SetActive(true);
		}
	}
}
