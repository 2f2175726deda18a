/*
 * Typed storage for GameMission records that reports its storage kind to StorageBase and gives the
 * relative path of its binary data file.
 */
using System;

using Common.Logger;
using EtherGUI;
using SharedTypes;
using UnityEngine;

[Serializable]
public class GameMissionStorage : StorageBase<GameMission> 
{
    #region StorageBase
    public override StorageType StorageType {
        get {
            return global::StorageType.GameMissions;
        }
    }
    #endregion

    #region StorageHelper

    public override string BinarySavePath {
        get {
        	return "../data/server/data/game_mission_data.bin";
        }
    }

    #endregion
}
