/*
 * Shows one unit in a friend's slot: its icon, race sprite, a "LVL n" label, and a frame sprite
 * chosen by the unit's rarity from the shared rarity icon parameters.
 */
using Extensions;
using UnityEngine;

class InGameFriendUnitSlot : UIForm
{
    #region SERIALIZE FIELD

    [SerializeField]
    UILabel _lvl;

    [SerializeField]
    UITexture _creatureIcon;

    [SerializeField]
    UISprite _raceIcon;

    [SerializeField]
    UISprite _frameIcon;

    #endregion

    #region PUBLIC METHODS

    public void setContent(UnitInstance unit)
    {
        _creatureIcon.textureName = unit.UnitData.Icon;
        _raceIcon.spriteName = unit.UnitData.GetRaceSpriteName();
        _lvl.text = "LVL " + unit.Level.ToString();

        // The atlas is set before the sprite name so the name resolves in the frame atlas;
        // MakePixelPerfect then sizes the widget to that sprite.
        _frameIcon.atlas = GameParamStorage.uiParamRarityIcons.friendListCreatureFrame.atlas;
        _frameIcon.spriteName = 
            GameParamStorage.uiParamRarityIcons.friendListCreatureFrame.getSpriteName(unit.UnitData.Rarity);
        _frameIcon.MakePixelPerfect();
    }

    #endregion
}
