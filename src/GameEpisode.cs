/*
 * Episode definition record held in GameEpisodeStorage and looked up by integer id. Its serialized
 * fields hold configuration: type, first mission, chest ids, rare unit pool settings, dialog
 * flags, Open Graph ids and buildings. Name and story text are instead read from
 * TextStorage.GameEpisodes, indexed by the same id. Protobuf membership is set per field, and
 * background texture, story data and building list carry only SerializeField, so they are not part
 * of the protobuf form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Veltelix.Common;
using ProtoBuf;
using UnityEngine;
using SharedTypes;
using Logic;

[Serializable]
[ProtoContract]
public class GameEpisode : IStorageData {
    public GameEpisode() {
    }

    /// <summary>
    /// Delegates to the shared storage instance; Exist lets a caller check an id before calling
    /// Get.
    /// </summary>
    public static GameEpisode Get(int id) {
        return GameEpisodeStorage.Instance.Get(id);
    }

    public static bool Exist(int id) {
        return GameEpisodeStorage.Instance.Contains(id);
    }

    public int Id {
        get {
            return _internalId;
        }
    }

    public string Name {
        get {
            return TextStorage.GameEpisodes[Id].Name;
        }
    }

    public ReadOnlyCollection<string> storyTexts {
        get {
            return TextStorage.GameEpisodes[_internalId].StoryTexts;
        }
    }

    public ReadOnlyCollection<string> storyNames {
        get {
            return TextStorage.GameEpisodes[_internalId].StoryNames;
        }
    }

    public ReadOnlyCollection<DialogDataEntry> storyData {
        get {
            return _storyData.AsReadOnly();
        }
    }

    /// <summary>
    /// Returns an empty string when index is at or past the end of StoryTexts; for example, with 3
    /// texts, index 2 gives the last text and index 3 gives an empty string. index must not be
    /// negative.
    /// </summary>
    public string getStoryDialog(int index) {
        return index < TextStorage.GameEpisodes[Id].StoryTexts.Count
            ? TextStorage.GameEpisodes[Id].StoryTexts[index]
            : string.Empty;
    }

    /// <summary>
    /// Picks og_id_live when Social.FBOpenGraph.LiveApp is true, and og_id otherwise.
    /// </summary>
    public string OGId {
        get {
            return Social.FBOpenGraph.LiveApp ? this.og_id_live : this.og_id;
        }
    }

    public BuildingList buildings {
        get {
            return _buildingList;
        }
    }

    /// <summary>
    /// Event has value 1, and EventBundleRequestLogicTask keeps only bundle entries whose mission
    /// belongs to an episode of this type.
    /// </summary>
    public enum Type {
        Normal = 0,
        Event
    }

    /// <summary>
    /// Типа эпизода.
    /// </summary>
    public Type type {
        get {
            return this._type;
        }
        set {
            this._type = value;
        }
    }

    public string backgroundTexture {
        get {
            return this._backgroundTexture;
        }
    }

    public GameMission firstMission {
        get {
            return GameMission.Get(this._firstMissionId);
        }
    }

    public ReadOnlyCollection<int> chestList {
        get {
            return _chestList.AsReadOnly();
        }
    }

    public PassiveAbilityGenerator passiveAbilityGenerator {
        get {
            return _passiveAbilityGenerator;
        }
    }

    public bool showStoryDialog {
        get {
            return this._showStoryDialog;
        }
    }

    public bool dialogBlackout {
        get {
            return this._dialogBlackout;
        }
    }

    public bool showTapToContinueLabel {
        get {
            return this._showTapToContinueLabel;
        }
    }

    public UnitDropConfiguration rareUnitsPool {
        get {
            return this._rareUnitsPool;
        }
    }

    public bool overrideRarePoolChance {
        get {
            return this._overrideRarePoolChance;
        }
    }

    public float rarePoolChance {
        get {
            return this._rarePoolChance;
        }
    }

    /// <summary>
    /// Protobuf tags run 1, 2 and then 4 to 14. Tag numbers identify fields in the binary form, so
    /// existing numbers must stay fixed when fields are added or removed.
    /// </summary>
    [SerializeField]
    [ProtoMember(1)]
    private int _internalId;

    [SerializeField]
    [ProtoMember(2)]
    private Type _type = Type.Normal;

    [SerializeField]
    private string _backgroundTexture = string.Empty;

    /// <summary>
    /// Unlike the other fields this one is public. firstMission passes the default of -1 unchanged
    /// to GameMission.Get.
    /// </summary>
    [SerializeField]
    [ProtoMember(4)]
    public int _firstMissionId = -1;

    [SerializeField]
    private List<DialogDataEntry> _storyData = new List<DialogDataEntry>();

    [SerializeField]
    [ProtoMember(5)]
    private List<int> _chestList = new List<int>();

    [SerializeField]
    [ProtoMember(6)]
    private string og_id = string.Empty;

    [SerializeField]
    [ProtoMember(7)]
    private PassiveAbilityGenerator _passiveAbilityGenerator = new PassiveAbilityGenerator();

    [SerializeField]
    [ProtoMember(8)]
    private bool _showStoryDialog = true;

    [SerializeField]
    [ProtoMember(9)]
    private bool _dialogBlackout = true;

    [SerializeField]
    [ProtoMember(10)]
    private UnitDropConfiguration _rareUnitsPool = new UnitDropConfiguration();

    /// <summary>
    /// Paired with _rarePoolChance; this class only exposes both values and applies neither.
    /// </summary>
    [SerializeField]
    [ProtoMember(11)]
    private bool _overrideRarePoolChance = false;

    [SerializeField]
    [ProtoMember(12)]
    private float _rarePoolChance;

    [SerializeField]
    [ProtoMember(13)]
    private string og_id_live = string.Empty;

    [SerializeField]
    [ProtoMember(14)]
    private bool _showTapToContinueLabel = true;

    /// <summary>
    /// Has no ProtoMember, so the building list is kept only through Unity serialization.
    /// </summary>
    [SerializeField]
    BuildingList _buildingList = new BuildingList();
}
