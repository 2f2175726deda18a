/*
 * Storage of GameEpisode records, tagged StorageType.GameEpisodes, whose binary data lives at a
 * fixed relative path.
 */
using System;
using Veltelix.Common;
using ProtoBuf;
using UnityEngine;

[Serializable]
public class GameEpisodeStorage : StorageBase<GameEpisode> {
    public GameEpisodeStorage() {
    }

    public override StorageType StorageType {
        get {
			return global::StorageType.GameEpisodes;
        }
    }

    public override string BinarySavePath {
        get {
            return "../data/server/data/game_episode_data.bin";
        }
    }
}
