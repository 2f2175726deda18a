/*
 * Fills the boss widget's icon and level from bossData and turns the unknown marker on or off.
 * Which parts are updated depends on a flags value, so one call can combine them; for example,
 * Icon | Level (value 3) sets both. bossData must be set before Icon or Level is requested.
 */
using Veltelix.Battle;
using System;
using UnityEngine;

public class BossWidget : UIForm {
    #region Types

    [Flags]
    public enum Property {
        Icon = 1 << 0,
        Level = 1 << 1,
        Unknown = 1 << 2
    }

    #endregion

    #region Fields

    [SerializeField]
    private UISprite _bossIcon;

    [SerializeField]
    private UILabel _bossLevel;

    [SerializeField]
    private UISprite _bossUnknown;

    #endregion

    #region Properties

    public BossData bossData { get; set; }

    #endregion

    #region Methods

    public void setContent(BossData bossData, Property properties) {
        this.bossData = bossData;
        setContent(properties);
    }

    public void setContent(Property properties) {
        var values = Enum.GetValues(typeof(Property));
        foreach(Property value in values) {
            // Unknown has no case in the switch; it is handled after the loop so that its sprite
            // is turned both on and off.
            if((properties & value) == value) {
                var val = value;
                switch(val) {
                case Property.Icon:
                    _bossIcon.spriteName = bossData.GetBossUnit().Data.Icon;
                    break;
                case Property.Level:
                    _bossLevel.text = bossData.Level.ToString();
                    break;
                }
            }
        }
        ui_setActiveRec(_bossUnknown, (properties & Property.Unknown) == Property.Unknown);
    }

    #endregion
}
