/*
 * Static helpers that restyle NGUI sprites for ability and unit icons. They tint icons as enabled
 * or disabled, pick one of four fixed ability icon sizes, show coloured form pips and set a race
 * icon. The tint helpers read their colours from the EoUIRoot instance. When that instance is
 * missing they log an error and leave the sprite unchanged.
 */
using System.Collections.Generic;
using Veltelix.BattleLogic;
using UnityEngine;

namespace Gui
{
	//Class for adjusting icon appearance
	public class IconsAdjuster
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(IconsAdjuster));
		/// <summary>
		/// Square sizes 62, 70, 80 and 92, which setAbil maps to Small through ExtraLarge.
		/// </summary>
		public static readonly Vector2 abilIconSmall = new Vector2(62.0f, 62.0f);
		public static readonly Vector2 abilIconMedium = new Vector2(70.0f, 70.0f);
		public static readonly Vector2 abilIconLarge = new Vector2(80.0f, 80.0f);
		public static readonly Vector2 abilIconExtraLarge = new Vector2(92.0f, 92.0f);
		
		public enum IconSize
		{
			Small,
			Medium,
			Large,
			ExtraLarge
		}
		
		private static void _setAbilSize(UISprite spr, Vector2 size)
		{
		}

		public static void setAbil(UISprite spr, IconSize size)
		{
			// An IconSize value outside the four named cases matches no branch and changes
			// nothing.
			switch (size)
			{
				case IconSize.Small:
					_setAbilSize(spr, abilIconSmall);
					break;
				case IconSize.Medium:
					_setAbilSize(spr, abilIconMedium);
					break;
				case IconSize.Large:
					_setAbilSize(spr, abilIconLarge);
					break;
				case IconSize.ExtraLarge:
					_setAbilSize(spr, abilIconExtraLarge);
					break;
			}
		}

		public static void setAbilDisabled(UISprite spr)
		{
			if (EoUIRoot.instance == null)
			{
				_log.Error("EoUIRoot.instance is null");
				return;
			}
			// The disabled ability tint replaces the whole colour, alpha included. setAbilEnabled
			// keeps the sprite's current alpha and only resets RGB to white.
			spr.color = EoUIRoot.instance.disabledAbilityTint;
		}

		public static void setAbilEnabled(UISprite spr)
		{
			if (EoUIRoot.instance == null)
			{
				_log.Error("EoUIRoot.instance is null");
				return;
			}
			spr.color = new Color(Color.white.r, Color.white.g, Color.white.b, spr.color.a);
		}

		public static void setUnitDisabled(UISprite spr)
		{
			if (EoUIRoot.instance == null)
			{
				_log.Error("EoUIRoot.instance is null");
				return;
			}
			// Only the RGB of the tint is used and the sprite keeps its own alpha. setUnitEnabled,
			// by contrast, sets opaque white.
			Color col = EoUIRoot.instance.disabledUnitTint;
			spr.color = new Color(col.r, col.g, col.b, spr.color.a);
		}

		public static void setUnitEnabled(UISprite spr)
		{
			if (EoUIRoot.instance == null)
			{
				_log.Error("EoUIRoot.instance is null");
				return;
			}
			spr.color = Color.white;
		}

		public static void setUnitFormIcons(List<UISprite> icons, int form)
		{
			// Forms cycle through the icons in passes. The pass number, wrapped by the palette
			// size, picks the colour, and the position within the pass gives how many icons are
			// shown. With 3 icons and 4 colours, form 5 gives colorIdx (4/3)%4 = 1 and 4%3+1 = 2
			// visible icons. Form 3 gives colour 0 and 3 icons, and form 0 gives colour 0 and no
			// icons. The icon count is a divisor, so the list must not be empty.
			int colorIdx = ((form - 1)/ icons.Count) % GameParamStorage.uiParam.formIconColors.Count;
			Color32 color = GameParamStorage.uiParam.formIconColors[colorIdx];
			int formIconsCount = ((form - 1) % icons.Count) + 1;
			for (int i = 0; i < formIconsCount; i++)
			{
				Common.GoHelper.ui_setActiveRec(icons[i], true);
				icons[i].color = color;
			}
			for (int i = formIconsCount; i < icons.Count; i++)
			{
				Common.GoHelper.ui_setActiveRec(icons[i], false);
			}
		}
		
		/// <summary>
		/// Hides the sprite for units of NoRace. Otherwise it shows the sprite with the race sprite
		/// name that UnitDataLocale returns.
		/// </summary>
		public static void setUnitRaceIcon(UISprite sprite, UnitInstance unit)
		{
			if (unit.UnitData.Race == UnitRace.NoRace) // NoRace is used as workaround not to scaleform errors
			{
				Common.GoHelper.ui_setActiveRec(sprite, false);
			}
			else
			{
				Common.GoHelper.ui_setActiveRec(sprite, true);
				sprite.spriteName = UnitDataLocale.GetRaceSpriteName(unit.UnitData);
			}
		}
	}
}
