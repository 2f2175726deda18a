/*
 * Shows one zone goal's progress as a terrain icon and a localized current/maximum value label,
 * with the icon resized pixel-perfect.
 */
using UnityEngine;
using Veltelix.Common;
using Extensions;

public class QuestProgressElement : UIForm
{
    [SerializeField]
    private UISprite _terrainIcon;

    [SerializeField]
    private UILabel _progressLabel;

    public void setContent(SharedTypes.TerrainType terrain, int currValue, int maxValue)
    {
        _terrainIcon.spriteName = GameParamStorage.uiParam.questTerrainIcon(terrain);
        _terrainIcon.MakePixelPerfect();
        _progressLabel.applyLocalizeDefault(currValue, maxValue);
    }
}
