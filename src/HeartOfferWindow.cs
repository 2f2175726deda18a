/*
 * Offers the player an extra life for a price. When shown, the window fills the price from the
 * life receipt and a message with the purchases left. Buying either completes the purchase and
 * runs onBuy or, when the player lacks resources, opens the ether offer.
 */
using System;
using UnityEngine;
using Ether;
using Extensions;

public class HeartOfferWindow : UIWindow {

	[SerializeField] private UIButton2 _closeButton;
	[SerializeField] private UIButton2 _buyButton;
	[SerializeField] private UILabel _priceLabel;
	[SerializeField] private UILabel _messageLabel;

	public Action onBuy;

	protected override void onWindowShow() {
		_priceLabel.text = EtherWorldEconomicsManager.getReceipt(EtherWorldEconomicsManager.ItemType.LIFE).getFirstNonZeroValue().ToString();
		_messageLabel.applyLocalizeDefault( GameParamStorage.storeParam.lifeSeqLimit - UserData.CurrentMissionData.LifeBoughtTimes );
	}

	protected override void onWindowHide() {
		// onBuy is cleared on hide, so it must be set anew for each showing.
		onBuy = null;
	}

	protected override void onAwake() {
		_buyButton.onAction += OnBuy;
		_closeButton.onAction += () => { hide( WindowMode.Animated ); };
	}

	private void OnBuy() {
		var receipt = EtherWorldEconomicsManager.getReceipt( EtherWorldEconomicsManager.ItemType.LIFE );
		if ( receipt.hasEnough() ) {
			// If buyItem fails, the window stays open and onBuy is not called.
			if ( EtherWorldEconomicsManager.buyItem( EtherWorldEconomicsManager.ItemType.LIFE ) ) {
				if ( onBuy != null ) {
					onBuy();
				}
				hide( WindowMode.Animated );
			}
		} else {
			// The ether offer receives the receipt's ether amount.
			MetagameGui.TransitionToEtherOffer( (int)receipt.get( SharedTypes.UserResource.ETHER ), null );
			Audio.SoundManager.Singleton.PlaySoundOneShot( MgSound.BUTTON_RELEASE );
		}
	}

}
