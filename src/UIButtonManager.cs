/*
 * Maps Tag_UIForm values to UIForm components so callers can spotlight, enable, show or hide one
 * control by its tag. The constructor fills a dictionary from windows that EoUIRoot already holds,
 * keeping each window's tagged forms whose tag passes a filter on the enum name's prefix or an
 * explicit list. Tags missing from the dictionary are resolved on demand in GetForm, which picks a
 * window from the tag name. Focus and IsActive use that fallback, but SetEnabled, Show and Hide
 * act only on dictionary entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIButtonManager
{
	/// <summary>
	/// Filled once in the constructor, and keys must be unique: Add throws if two windows report
	/// the same tag.
	/// </summary>
	private Dictionary<Tag_UIForm, UIForm> m_buttons = new Dictionary<Tag_UIForm, UIForm>(0x10);

	public UIButtonManager()
	{
		// Init returns false without adding anything when EoUIRoot has no instance of that window,
		// so only windows present at construction time are cached.
		this.Init<BattleBriefing>(tag => tag.ToString().StartsWith("BattleBriefing"));
		this.Init<AbilityPanel>(tag => tag.ToString().StartsWith("AbilityPanel"));
		this.Init<MetagamePanel>(tag => tag.ToString().StartsWith("Metagame"));
		this.Init<MetagameBottomPanel>(tag => tag.ToString().StartsWith("Metagame"));
		this.Init<CornerMenuWindow>(tag => tag.ToString().StartsWith("Metagame"));
		this.Init<FusionRoundBottomPanel>(tag => tag.ToString().StartsWith("Fusion"));
		this.Init<PassiveAbilityChangeWindow>(tag => tag.ToString().StartsWith("PassiveAbility"));
		this.Init<ResourcesPanel>(tag => tag.ToString().StartsWith("Resource"));
		// The shop is filtered by an explicit tag list rather than by a name prefix.
		this.Init<ShopWindow>(tag => ((((tag == Tag_UIForm.Shop_CategoryList) || (tag == Tag_UIForm.Shop_PackegeList)) || ((tag == Tag_UIForm.Shop_CloseButton) || (tag == Tag_UIForm.Shop_Category01))) || ((tag == Tag_UIForm.Shop_Category02) || (tag == Tag_UIForm.Shop_Category03))) || (tag == Tag_UIForm.Shop_SpecialButton));
		// With Metagame_Joker removed, GetForm resolves it from MetagamePanel at call time, and
		// Show and Hide toggle it only through ShowRecycleButton.
		this.m_buttons.Remove(Tag_UIForm.Metagame_Joker);
	}

	public void Focus(Tag_UIForm buttonTag, FocusEffectType effectType, float scale = 1f)
	{
		// Defaults to no offset, blackout on, and hiding only when the target's collider is
		// clicked.
		this.Focus(buttonTag, Vector3.zero, effectType, false, true, scale);
	}

	public void Focus(Tag_UIForm buttonTag, Vector3 offset, FocusEffectType effectType, bool hideOnAnyClick, bool blackout, float scale = 1f)
	{
		UIForm form = this.GetForm(buttonTag);
		if (form != null)
		{
			FocusWidget widget = EoUIRoot.get<FocusWidget>();
			widget.show(UIWindow.WindowMode.Animated, null);
			FocusEffect effect = widget.SetUIForm(form, effectType, offset);
			// The Unity object check treats both a null effect and a destroyed effect as missing.
			if (effect)
			{
				effect.SetScale(scale);
				effect.ClickColliderOnly = !hideOnAnyClick;
				effect.BlackoutEnabled = blackout;
			}
		}
		else
		{
			// If the tag cannot be resolved, only a warning is logged and no focus is shown.
			Debug.LogWarning("uiForm == null. " + buttonTag);
		}
	}

	private UIForm GetForm(Tag_UIForm tag)
	{
		UIForm form = null;
		// An uncached tag is looked up in a window chosen by its name prefix, with the first match
		// winning. For example, a tag whose name starts with EpMap resolves through MissionMap. If
		// no branch matches, wnd stays null.
		if (!this.m_buttons.TryGetValue(tag, out form))
		{
			object wnd = null;
			if (tag.ToString().StartsWith("EpMap"))
			{
				wnd = EoUIRoot.get<MissionMap>();
			}
			else if (tag.ToString().StartsWith("Fusion"))
			{
				wnd = EoUIRoot.get<UnitTableWindowDefault>();
			}
			else if (tag.ToString().StartsWith("DeckBuilding"))
			{
				wnd = EoUIRoot.get<UnitTableWindowArenaDeckBuilding>();
			}
			else if (tag == Tag_UIForm.Metagame_Joker)
			{
				wnd = EoUIRoot.get<MetagamePanel>();
			}
			else if (tag.ToString().StartsWith("Glyph_Slot"))
			{
				wnd = EoUIRoot.get<ResourcesPanel>();
			}
			else if (tag.ToString().StartsWith("Shop"))
			{
				wnd = EoUIRoot.get<ShopWindow>();
			}
			else if (tag.ToString().StartsWith("ArenaPvp"))
			{
				wnd = EoUIRoot.get<PvPArenaWindow>();
			}
			// The result is not stored, so every call for an uncached tag repeats the lookup.
			form = GameTags.Get<Tag_UIForm, UIForm>(wnd, tag);
		}
		return form;
	}

	private bool Init<T>(Func<Tag_UIForm, bool> tagFilter) where T: UIWindow
	{
		T uIWindow = EoUIRoot.get<T>();
		if (uIWindow == null || tagFilter == null)
		{
			return false;
		}
		IEnumerator<KeyValuePair<Tag_UIForm, UIForm>> enumerator = GameTags.Get<Tag_UIForm, UIForm>(uIWindow, tagFilter).GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<Tag_UIForm, UIForm> current = enumerator.Current;
				this.m_buttons.Add(current.Key, current.Value);
			}
		}
		finally
		{
			if (enumerator != null)
			{
				enumerator.Dispose();
			}
		}
		return true;
	}

	public bool IsActive(Tag_UIForm tag)
	{
		// For this tag, the shop window's state decides: the window must be active and in Category
		// mode.
		if (tag == Tag_UIForm.Shop_PackegeList)
		{
			ShopWindow window = EoUIRoot.get<ShopWindow>();
			return ((window != null) && window.isActive()) && (window.ShopMode == ShopWindow.Mode.Category);
		}
		UIForm uiForm = this.GetForm(tag);
		// A form counts as active only if it is active in the hierarchy, enabled, and not playing
		// an animation.
		return (uiForm != null) && (uiForm.gameObject.activeInHierarchy && uiForm.enabled && !uiForm.isAnimationPlaying());
	}

	public void SetEnabled(Tag_UIForm buttonTag, bool enabled)
	{
		UIForm form = null;
		if ((this.m_buttons.TryGetValue(buttonTag, out form) && (form != null)) && (form != null))
		{
			// The type checks run in order. A form of none of these types falls back to its own
			// collider, then to a child UIFormEventListener's collider.
			if (form is UIButton_new)
			{
				((UIButton_new) form).isActive = enabled;
			}
			else if (form is UIButton)
			{
				((UIButton) form).isEnabled = enabled;
			}
			else if (form is UIButton2)
			{
				((UIButton2) form).isEnabled = enabled;
			}
			else if (form is AbilitySlot)
			{
				AbilitySlot slot = form as AbilitySlot;
				if (slot != null)
				{
					slot.isEnabled = enabled;
				}
			}
			else if (form.collider != null)
			{
				form.collider.enabled = enabled;
			}
			else
			{
				UIFormEventListener componentInChildren = form.GetComponentInChildren<UIFormEventListener>();
				if ((componentInChildren != null) && componentInChildren.collider)
				{
					componentInChildren.collider.enabled = enabled;
				}
			}
		}
	}

	public void Show(Tag_UIForm buttonTag)
	{
		UIForm form = null;
		if ((this.m_buttons.TryGetValue(buttonTag, out form) && (form != null)) && (form != null))
		{
			form.checkAndSetActiveRec(true);
		}
		// The Joker is not in the dictionary, so this branch is its only effect.
		if (buttonTag == Tag_UIForm.Metagame_Joker)
		{
			EoUIRoot.get<MetagamePanel>().ShowRecycleButton(true);
		}
	}

	public void Hide(Tag_UIForm buttonTag)
	{
		UIForm form = null;
		if ((this.m_buttons.TryGetValue(buttonTag, out form) && (form != null)) && (form != null))
		{
			form.checkAndSetActiveRec(false);
		}
		if (buttonTag == Tag_UIForm.Metagame_Joker)
		{
			EoUIRoot.get<MetagamePanel>().ShowRecycleButton(false);
		}
	}
}
