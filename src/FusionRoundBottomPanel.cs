/*
 * Bottom panel of the fusion screen, which switches between two states, deck selection and the
 * fusion scene, and routes the apply, back and shop buttons. Each state shows its own window and
 * installs its own apply and back handlers, which valid button releases then invoke. Presses and
 * releases fire animation events whose names depend on the current state. A release only counts
 * when the pointer is still over the button. Applying in the fusion scene checks deck size and
 * ether, may show warning dialogs one by one, and then triggers the fuse.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Common;
using Veltelix.Common;
using SharedTypes;
using Logic;

public class FusionRoundBottomPanel : UIWindow
{
	public enum RoundPanelState
	{
		DECK_SELECTION=0,				
		FUSION_SCENE					
	}
	
	/// <summary>
	/// Seconds for which the apply and back colliders stay disabled after each state change, so
	/// repeat taps are blocked during the transition.
	/// </summary>
	[SerializeField] private float m_colliderDisabledTime;
	private RoundPanelState m_state;
	#region Events
	
	private static Event EVT_FUSION_APPLY_PRESS = Event.get("FUSION_APPLY_PRESS");
	private static Event EVT_FUSION_APPLY_RELEASE = Event.get("FUSION_APPLY_RELEASE");
	private static Event EVT_FUSION_APPLY_MOVEOUT = Event.get("FUSION_APPLY_MOVEOUT");
	
	private static Event EVT_DECK_APPLY_PRESS = Event.get("DECK_APPLY_PRESS");
	private static Event EVT_DECK_APPLY_RELEASE = Event.get("DECK_APPLY_RELEASE");
	private static Event EVT_DECK_APPLY_MOVEOUT = Event.get("DECK_APPLY_MOVEOUT");
	
	private static Event EVT_FUSION_CANCEL_PRESS = Event.get("FUSION_CANCEL_PRESS");
	private static Event EVT_FUSION_CANCEL_RELEASE = Event.get("FUSION_CANCEL_RELEASE");
	private static Event EVT_FUSION_CANCEL_MOVEOUT = Event.get("FUSION_CANCEL_MOVEOUT");
	
	private static Event EVT_DECK_CANCEL_PRESS = Event.get("DECK_CANCEL_PRESS");
	private static Event EVT_DECK_CANCEL_RELEASE = Event.get("DECK_CANCEL_RELEASE");
	private static Event EVT_DECK_CANCEL_MOVEOUT = Event.get("DECK_CANCEL_MOVEOUT");
	
	private static Event EVT_SHOP_PRESS = Event.get("SHOP_PRESS");
	private static Event EVT_SHOP_RELEASE = Event.get("SHOP_RELEASE");
	private static Event EVT_SHOP_MOVEOUT = Event.get("SHOP_MOVEOUT");
	
	private static Event EVT_ENABLE_APPLY_BUTTON = Event.get("DECK_APPLY_ENABLED");
	private static Event EVT_DISABLE_APPLY_BUTTON = Event.get("DECK_APPLY_DISABLED");
	#endregion
	
	[GameTag(Tag_UIForm.Fusion_Apply)]
	[SerializeField] private UIButton m_applyButton;
	[SerializeField] private UIButton m_shopButton;
	[SerializeField] private UISprite m_shopButtonBackground;
	[SerializeField] private UISprite m_shopButtonIcon;
	[GameTag(Tag_UIForm.Fusion_Back)]
	[SerializeField] private UIButton m_backButton;
	[SerializeField] private UILabel m_fusionCost;
	[SerializeField] private UISprite m_fusionCostSpriteFirst;
	[SerializeField] private UISprite m_fusionCostSpriteSecond;
	/// <summary>
	/// Assigned in show and read by the apply handlers; its base unit and added units decide the
	/// checks, the cost and the warnings.
	/// </summary>
	private UnitProcessor.FusionSelection m_fusionSelection;
		
	/// <summary>
	/// Set by mf_SetupNewState to the handler for the current state and invoked on a valid release;
	/// it is null until a state has been set up.
	/// </summary>
	private Action onApplyRelease;
	private Action onBackRelease;
		
	/// <summary>
	/// Invoked without a null check when a deck apply succeeds, so the owner must assign it before
	/// that happens.
	/// </summary>
	public Action onApplyDeckSelection;

	/// <summary>
	/// m_wasLastHit becomes false when a drag leaves the button. A release then fires a move-out
	/// event instead of the action and resets the flag to true.
	/// </summary>
	private bool m_wasDragging = true;
	private bool m_wasLastHit = true;	
	
	public RoundPanelState state
	{
		get
		{
			return m_state;
		}
		set
		{
			m_state = value;
		}
	}
	
	/// <summary>
	/// Each mf_Fire helper picks the DECK_ event while in deck selection and the FUSION_ event
	/// otherwise.
	/// </summary>
	private void mf_FireApplyPressEvent()
	{
		if(m_state == RoundPanelState.DECK_SELECTION)
		{
			fireEvent(EVT_DECK_APPLY_PRESS);
		}
		else
		{
			fireEvent(EVT_FUSION_APPLY_PRESS);
		}
	}
	
	private void mf_FireApplyReleaseEvent()
	{
		if(m_state == RoundPanelState.DECK_SELECTION)
		{
			fireEvent(EVT_DECK_APPLY_RELEASE);
		}
		else
		{
			fireEvent(EVT_FUSION_APPLY_RELEASE);
		}
	}
	
	private void mf_FireApplyMoveOutEvent()
	{
		if(m_state == RoundPanelState.DECK_SELECTION)
		{
			fireEvent(EVT_DECK_APPLY_MOVEOUT);
		}
		else
		{
			fireEvent(EVT_FUSION_APPLY_MOVEOUT);
		}
	}
	
	private void mf_FireBackPressEvent()
	{
		if(m_state == RoundPanelState.DECK_SELECTION)
		{
			fireEvent(EVT_DECK_CANCEL_PRESS);
		}
		else
		{
			fireEvent(EVT_FUSION_CANCEL_PRESS);
		}
	}
	
	private void mf_FireBackReleaseEvent()
	{
		if(m_state == RoundPanelState.DECK_SELECTION)
		{
			fireEvent(EVT_DECK_CANCEL_RELEASE);
		}
		else
		{
			fireEvent(EVT_FUSION_CANCEL_RELEASE);
		}
	}
	
	private void mf_FireBackMoveOutEvent()
	{
		if(m_state == RoundPanelState.DECK_SELECTION)
		{
			fireEvent(EVT_DECK_CANCEL_MOVEOUT);
		}
		else
		{
			fireEvent(EVT_FUSION_CANCEL_MOVEOUT);
		}
	}
	
	protected override void onInitEvents()
	{
		registerEvent(EVT_FUSION_APPLY_PRESS);
		registerEvent(EVT_FUSION_APPLY_RELEASE);
		registerEvent(EVT_FUSION_APPLY_MOVEOUT);
				
		registerEvent(EVT_DECK_APPLY_PRESS);
		registerEvent(EVT_DECK_APPLY_RELEASE);
		registerEvent(EVT_DECK_APPLY_MOVEOUT);
				
		registerEvent(EVT_FUSION_CANCEL_PRESS);
		registerEvent(EVT_FUSION_CANCEL_RELEASE);
		registerEvent(EVT_FUSION_CANCEL_MOVEOUT);		
				
		registerEvent(EVT_DECK_CANCEL_PRESS);
		registerEvent(EVT_DECK_CANCEL_RELEASE);
		registerEvent(EVT_DECK_CANCEL_MOVEOUT);		
				
		registerEvent(EVT_SHOP_PRESS);
		registerEvent(EVT_SHOP_RELEASE);
		registerEvent(EVT_SHOP_MOVEOUT);
		
		registerEvent(EVT_DISABLE_APPLY_BUTTON);
		registerEvent(EVT_ENABLE_APPLY_BUTTON);
	}
		
	/// <summary>
	/// Throws if asked to enter the current state. It disables apply and back for a while and hides
	/// the outgoing state's window: the deck table without animation, or the fusion HUD with a
	/// closing sound. Then it sets up the new state.
	/// </summary>
	private void mf_SetState(RoundPanelState state)
	{
		if(m_state == state)
		{
			throw new Exception("Curr state and new state must not be equal");
		}
		
		// Disable buttons
		StartCoroutine(mf_TempDisableColliders(m_colliderDisabledTime));
		
		switch(m_state)
		{
			case RoundPanelState.DECK_SELECTION:
				// Hide army seleciton 
				EoUIRoot.get<UnitTableWindowDefault>().hide(WindowMode.NotAnimated);
																
			break;
			case RoundPanelState.FUSION_SCENE:
				// Play fusion tray close sound
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_ON_SHOW_DECK);
				
				// Hide fusion scene
				EoUIRoot.get<FusionHUD>().hide();
				break;
		}
		
		mf_SetupNewState(state);
	}
	
	/// <summary>
	/// Unlike mf_SetState, it neither hides the old window nor rejects a repeat, so show can call
	/// it on a panel that was just opened.
	/// </summary>
	private void mf_SetupNewState(RoundPanelState state)
	{
		// Setup new pane state
		m_state = state;
			
		switch(m_state)
		{
			case RoundPanelState.DECK_SELECTION:
				
				// Show army selection
				EoUIRoot.get<UnitTableWindowDefault>().show();
						
				// Register callbacks
				onApplyRelease = mf_OnDeckApplyRelease;
				onBackRelease = mf_OnDeckBackRelease;
								
				break;
			case RoundPanelState.FUSION_SCENE:
				
				// Show fusion scene
				EoUIRoot.get<FusionHUD>().show();
				
				// Register callbacks
				onApplyRelease = mf_OnFusionApplyRelease;
				onBackRelease = mf_OnFusionBackRelease;
				break;
		}
	}
	
	private void mf_changeState()
	{
		// Toggles between the two states: DECK_SELECTION (0) gives (0 + 1) % 2 = 1, FUSION_SCENE,
		// and FUSION_SCENE gives (1 + 1) % 2 = 0.
		mf_SetState( (RoundPanelState)( ((int)m_state + 1) % 2) );
	}
	
	public void ChangeState()
	{
		// Fires the back release event for the state being left before switching.
		mf_FireBackReleaseEvent();
		mf_changeState();
	}

	/// <summary>
	/// All three buttons share mf_onDrag, so a drag on any of them updates the same last-hit flag.
	/// </summary>
	private void Awake()
	{
		getEventListener(m_applyButton).onPress += (GameObject button, bool isPressed) =>
		{
			mf_onApplyPress(button, isPressed);
		};
		
		getEventListener(m_shopButton).onPress += (GameObject button, bool isPressed) =>
		{
			mf_onShopPress(button, isPressed);
		};

		getEventListener(m_backButton).onPress += (GameObject button, bool isPressed) =>
		{
			mf_onBackPress(button, isPressed);
		};

		getEventListener(m_applyButton).onDrag += (GameObject button, Vector2 delta) =>
		{
			mf_onDrag(button, delta);
		};
		getEventListener(m_shopButton).onDrag += (GameObject button, Vector2 delta) =>
		{
			mf_onDrag(button, delta);
		};
		getEventListener(m_backButton).onDrag += (GameObject button, Vector2 delta) =>
		{
			mf_onDrag(button, delta);
		};
	}

	void mf_onDrag(GameObject button, Vector2 delta)
	{
		// Records whether the collider under the pointer is still this button, so a later release
		// can tell a tap from a drag off the button.
		m_wasLastHit = UICamera.lastHit.collider == button.collider;
		m_wasDragging = true;
	}
	
	void mf_onShopPress(GameObject button, bool isPressed)
	{
		// A release opens the store only if the pointer was last over the button; a press just
		// fires the press event.
		if (!isPressed && m_wasDragging)
		{
			if (m_wasLastHit)
			{
				fireEvent(EVT_SHOP_RELEASE);

				// Play shop button sound
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_SHOP);

				MetagameGui.TransitionToStore();
			}
			else
			{
				fireEvent(EVT_SHOP_MOVEOUT);
				m_wasLastHit = true;
			}
		}
		else
		{
			fireEvent(EVT_SHOP_PRESS);
		}
	}
	
	void mf_onApplyPress(GameObject button, bool isPressed)
	{
		// Input is ignored entirely while a fusion scene controller exists and has not finished
		// loading.
		if (FusionSceneController.instance && !FusionSceneController.instance.isAllLoaded)
			return;

		if (!isPressed && m_wasDragging)
		{
			if (m_wasLastHit)
			{
				// Only deck selection fires its release event here. In the fusion scene,
				// EVT_FUSION_APPLY_RELEASE is fired later by the fusion handler, after its checks
				// pass.
				if (m_state == RoundPanelState.DECK_SELECTION)
				{
					fireEvent(EVT_DECK_APPLY_RELEASE);
				}

				// Play army fuse button sound
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_APPLY);

				onApplyRelease();
			}
			else
			{
				mf_FireApplyMoveOutEvent();
				m_wasLastHit = true;
			}
		}
		else
		{
			mf_FireApplyPressEvent();
		}
	}
	
	void mf_onBackPress(GameObject button, bool isPressed)
	{
		if (!isPressed && m_wasDragging)
		{
			if (m_wasLastHit)
			{
				mf_FireBackReleaseEvent();

				// Play fuse back button sound
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_BACK);

				onBackRelease();
			}
			else
			{
				mf_FireBackMoveOutEvent();
				m_wasLastHit = true;
			}
		}
		else
		{
			mf_FireBackPressEvent();
		}
	}

	/// <summary>
	/// Guards run in order: first the deck minimum size for the number of feeders, then at least
	/// two units in the collection (Count - 1 &lt; 1 rejects 1 or 0). Each failure queues an info
	/// message and returns.
	/// </summary>
	void mf_OnFusionApplyRelease()
	{
		// Check min deck size
		if (!UserData.UnitCollection.CanFeed(m_fusionSelection.addUnits.Count))
		{
			EtherGUI.LogicTasksWrap.queueInfoMessageTask(TextStorage.
				ParseAndFormat("FwCantFuseBecauseOfMinDeckSize",
				GameParamStorage.unitDeckParam.deckMinSize), string.Empty, string.Empty, null);
			return;
		}
		// You cannot fuse creatures when there are no creatures left.
		if (UserData.UnitCollection.Count - 1 < 1)
		{
			EtherGUI.LogicTasksWrap.queueInfoMessageTask(
				"You can not fuse anymore.",
				string.Empty, string.Empty, null);
			return;
		}

		// Ether is charged only if the fusion raises the level. The base unit is cloned, given the
		// result's experience, and the levels are compared; for example, a level 5 unit that stays
		// at 5 costs nothing.
		UnitProcessor.EnhanceResult result = UnitProcessor.GetEnhanceOutput(m_fusionSelection.baseUnit, m_fusionSelection.addUnits);
		UnitInstance afterUnit = m_fusionSelection.baseUnit.Clone();
		afterUnit.AddExperience(result.exp);
		
		// Charges ether only on a level change, fires the fusion release event and starts the fuse
		// on the fusion HUD. When warnings exist and the feature is on, the same steps run only
		// after the user confirms every warning.
		Action onApplyAction = () =>
		{
			var warningKeys = GetWarningMessageKeys();
			if (warningKeys.Count == 0 || !GameCore.isFeatureEnabled(GameFeature.ShowFusionWarnings))
			{
				if (afterUnit.Level != m_fusionSelection.baseUnit.Level)
				{
					UserData.Stats.DecrResource(UserResource.ETHER, result.price);
				}
				
				fireEvent(EVT_FUSION_APPLY_RELEASE);
				
				EoUIRoot.get<FusionHUD>()._onFuseClick(gameObject);
			}
			else
			{
				ShowWarnings(warningKeys, () =>
				{
					if (afterUnit.Level != m_fusionSelection.baseUnit.Level)
					{
						UserData.Stats.DecrResource(UserResource.ETHER, result.price);
					}
					
					fireEvent(EVT_FUSION_APPLY_RELEASE);
					
					EoUIRoot.get<FusionHUD>()._onFuseClick(gameObject);
				});
				
			}
		};

		// Runs at once when ether covers the price or nothing would be charged; otherwise the
		// ether offer receives the price and the action to run afterwards.
		if (UserData.Stats.Ether >= result.price || afterUnit.Level == m_fusionSelection.baseUnit.Level)
		{
			onApplyAction();
		}
		else
		{
			MetagameGui.TransitionToEtherOffer(result.price, onApplyAction);
		}
	}
	
	/// <summary>
	/// Refuses with a message if the base unit is already at max level. Otherwise it runs the
	/// owner's callback and switches to the fusion scene. The cost label and sprites are shown only
	/// when the fusion would raise the level.
	/// </summary>
	void mf_OnDeckApplyRelease()
	{
		if(m_fusionSelection.baseUnit.IsMaxLevel)
		{
			EtherGUI.LogicTasksWrap.queueInfoMessageTask(
				TextStorage.ParseAndFormat("FusionWindow_MaxLevel",
				m_fusionSelection.baseUnit.MaxLevel), string.Empty, string.Empty, null);
		}
		else
		{
			onApplyDeckSelection();
			mf_changeState();
			
			UnitProcessor.EnhanceResult result = UnitProcessor.GetEnhanceOutput(m_fusionSelection.baseUnit, m_fusionSelection.addUnits);
			UnitInstance afterUnit = m_fusionSelection.baseUnit.Clone();
			afterUnit.AddExperience(result.exp);
			
			if (afterUnit.Level != m_fusionSelection.baseUnit.Level)
			{
				UIForm.ui_setActiveRec(m_fusionCost, true);
				UIForm.ui_setActiveRec(m_fusionCostSpriteFirst, true);
				UIForm.ui_setActiveRec(m_fusionCostSpriteSecond, true);
				m_fusionCost.text = result.price.ToString();
			}
			else
			{
				UIForm.ui_setActiveRec(m_fusionCost, false);
				UIForm.ui_setActiveRec(m_fusionCostSpriteFirst, false);
				UIForm.ui_setActiveRec(m_fusionCostSpriteSecond, false);
			}
		}
	}
	
	void mf_OnFusionBackRelease()
	{
		mf_changeState();
	}
	
	/// <summary>
	/// Back in deck selection clears the fusion selection and leaves for the metagame instead of
	/// changing state.
	/// </summary>
	void mf_OnDeckBackRelease()
	{
		m_fusionSelection.clear();
		MetagameGui.TransitionToMetagame();
	}
	
	public void EmulateBackClick()
	{
		StartCoroutine(EmulateBackClick_C());
	}

	/// <summary>
	/// Sends a press, waits one frame, then forces both flags true, so the release counts as a tap
	/// on the button and runs the back handler.
	/// </summary>
	IEnumerator EmulateBackClick_C()
	{
		m_backButton.SendMessage("OnPress", true);
		yield return null;
		m_wasDragging = true;
		m_wasLastHit = true;
		m_backButton.SendMessage("OnPress", false);	
	}

	/// <summary>
	/// Resets the apply animations and sets up the given state without the transition checks of
	/// mf_SetState. It disables the apply button when the selection has no added units.
	/// </summary>
	public void show(RoundPanelState state, UnitProcessor.FusionSelection selection)
	{
		base.show();
		
		// Reset button states
		sampleAnimation(EVT_DECK_APPLY_RELEASE, SampleMethod.FirstFrame);
		sampleAnimation(EVT_DECK_APPLY_PRESS, SampleMethod.FirstFrame);
		
		mf_SetupNewState(state);
		
		m_fusionSelection = selection;
		
		if (selection.addUnits.Count == 0)
		{
			m_applyButton.collider.enabled = false;
			
			sampleAnimation(EVT_DISABLE_APPLY_BUTTON, SampleMethod.LastFrame);
		}

		m_wasDragging = true;
		m_wasLastHit = true;
	}
	
	public void DisableApplyButton()
	{
		// Fires the disable event only when the collider was enabled, so repeated calls don't
		// replay it; EnableApplyButton fires its event every time.
		if (m_applyButton.collider.enabled)
		{
			m_applyButton.collider.enabled = false;
			fireEvent(EVT_DISABLE_APPLY_BUTTON);
		}
	}
	
	public void EnableApplyButton()
	{
		m_applyButton.collider.enabled = true;
		fireEvent(EVT_ENABLE_APPLY_BUTTON);
	}
	
	public void hide()
	{
		m_applyButton.collider.enabled = true;
		m_backButton.collider.enabled = true;
		// Both colliders are re-enabled first because stopping coroutines also cancels any pending
		// mf_TempDisableColliders that would have restored them.
		StopAllCoroutines();
	}

	protected override void onWindowShow()
	{
		// The shop collider follows the Shop feature flag. When the feature is off, the background
		// is desaturated and both sprites take the configured disabled colours.
		m_shopButton.collider.enabled = GameCore.isFeatureEnabled(GameFeature.Shop);
		if (m_shopButton.collider.enabled)
		{
			m_shopButtonBackground.saturate = 1f;
			m_shopButtonBackground.color = Color.white;
			m_shopButtonIcon.color = Color.white;
		}
		else
		{
			m_shopButtonBackground.saturate = 0f;
			m_shopButtonBackground.color = GameParamStorage.uiParam.disabledButtonBackgroundColor;
			m_shopButtonIcon.color = GameParamStorage.uiParam.disabledButtonIconColor;
		}

		// The cancel release animation is sampled at its last frame now and again one frame later
		// through HideFuseLabel.
		sampleAnimation(EVT_FUSION_CANCEL_RELEASE, SampleMethod.LastFrame);
		StartCoroutine(HideFuseLabel());
	}

	IEnumerator HideFuseLabel()
	{
		yield return null;
		sampleAnimation(EVT_FUSION_CANCEL_RELEASE, SampleMethod.LastFrame);
	}

	private IEnumerator mf_TempDisableColliders(float time)
	{
		m_applyButton.collider.enabled = false;
		m_backButton.collider.enabled = false;
		yield return new WaitForSeconds(time);
		m_applyButton.collider.enabled = true;
		m_backButton.collider.enabled = true;
	}

	private void ShowDialogBox(string text, Action okHandler)
	{
		UIDialogBox dialogBox = EoUIRoot.get<UIDialogBox>();
		// Yes hides the box without animation and then runs okHandler if it is set; no only hides
		// it with the default animation.
		dialogBox.setContent(text,
			() => { dialogBox.hide(WindowMode.NotAnimated); if (okHandler != null) { okHandler(); } },
			() => { dialogBox.hide(); },
			TextStorage.GetText("yes_button"),
			TextStorage.GetText("no_button"));
		GameCore.Session.TaskManager.addTask(new Logic.ShowWindowTask(dialogBox, true));
	}

	/// <summary>
	/// Shows the warnings one dialog at a time. Confirming removes the first key from the caller's
	/// list and recurses, and onApply runs once the list is empty. Declining any dialog ends the
	/// chain, so onApply never runs.
	/// </summary>
	private void ShowWarnings(List<string> warningKeys, Action onApply)
	{
		if (warningKeys.Count > 0)
		{
			ShowDialogBox(TextStorage.GetText(warningKeys[0]), () =>
			{
				warningKeys.RemoveAt(0);
				ShowWarnings(warningKeys, onApply);
			});
		}
		else if (onApply != null)
		{
			onApply();
		}
	}

	private List<String> GetWarningMessageKeys()
	{
		// Returns no warnings when there is no base unit. Otherwise each non-null feeder can set
		// three flags: it is in a deck, it has a higher level than the base and is not ether, or
		// it has a higher rarity. Keys are added in the order level, deck, rarity, each at most
		// once.
		List<String> warningKeys = new List<String>();
		
		if(m_fusionSelection.baseUnit == null)
		{
			return warningKeys;
		}
		
		bool inDeck = false;
		bool greaterLevel = false;
		bool greaterTier = false;
		
		foreach(UnitInstance unit in m_fusionSelection.addUnits)
		{
			if (unit == null)
			{
				continue;
			}
			
			if(unit.IsInDeck)
			{
				inDeck = true;
			}
			
			if(unit.Level > m_fusionSelection.baseUnit.Level && !unit.IsEther)
			{
				greaterLevel = true;
			}
			
			if(unit.UnitData.Rarity > m_fusionSelection.baseUnit.UnitData.Rarity)
			{
				greaterTier = true;
			}
		}

		if(greaterLevel)
		{
			warningKeys.Add("FwFeedersGreaterLevelMsg");
		}
		
		if(inDeck)
		{
			warningKeys.Add("FwFeedersInArmyMsg");
		}
		if(greaterTier)
		{
			warningKeys.Add("FwFeedersGreaterRarityMsg");
		}
		
		return warningKeys;
	}
}
