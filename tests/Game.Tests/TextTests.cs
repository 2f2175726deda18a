using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Veltelix.Common;
using Xunit;

/// <summary>The game's texts, as GameCore's Localization chooses their language at the start.</summary>
public class TextTests : IDisposable
{
    readonly string _resources = Engine.ResourcesPath;
    readonly CultureInfo _culture = CultureInfo.CurrentUICulture;
    readonly GameObject _core = new GameObject("GameCore");

    public void Dispose()
    {
        UnityEngine.Object.DestroyImmediate(_core);
        CultureInfo.CurrentUICulture = _culture;
        Engine.ResourcesPath = _resources;
        TextStorage.RefreshData();
    }

    static string RepositoryRoot()
    {
        string folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "Game.sln")))
            folder = Path.GetDirectoryName(folder);
        return folder;
    }

    /// <summary>
    /// On an English system Localization picks English, and the texts come from the shipped files of that
    /// language: a common text (localization/en/common) and a data item's name (localization/en/gameMissions.txt).
    /// </summary>
    [Fact]
    public void TheTextsLoadFromTheShippedFilesInTheLanguageLocalizationChose()
    {
        Engine.ResourcesPath = Path.Combine(RepositoryRoot(), "data", "Resources");
        CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
        TextStorage.RefreshData();
        Localization._isInit = false;

        _core.AddComponent<Localization>().Start();

        Assert.Equal(Language.English, TextStorage.Language);
        Assert.Equal("Yes", TextStorage.GetText("yes_button"));
        Assert.Equal("First Stones", TextStorage.GameMissions[1].Name);
    }

    /// <summary>
    /// Every mission of the shipped data has its English name and description (GameMission.Name and Desc, which a
    /// mission's briefing shows): mission 2's briefing showed both empty.
    /// </summary>
    [Fact]
    public void EveryMissionOfTheShippedDataHasItsNameAndDescriptionInEnglish()
    {
        Engine.ResourcesPath = Path.Combine(RepositoryRoot(), "data", "Resources");
        TextStorage.RefreshData();
        TextStorage.Language = Language.English;
        string missions = File.ReadAllText(Path.Combine(Engine.ResourcesPath, "Serialized", "GameMissionStorage.asset"));
        int[] ids = Regex.Matches(missions, "\"_internalId\": (\\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.Contains(2, ids);
        Assert.All(ids, id => Assert.False(string.IsNullOrEmpty(TextStorage.GameMissions[id].Name) || string.IsNullOrEmpty(TextStorage.GameMissions[id].Desc), "mission " + id));
    }

    /// <summary>
    /// Every key that the game's code looks up by its literal name (GetText, TryGetText, ParseAndFormat,
    /// TryParseAndFormat, setTextById, parseTextById) or passes to a social task's onError (whose error the windows
    /// show through GetText; a key made of the network's prefix and a name, for Facebook and Google Play Games) has
    /// its English text in the shipped common files: a message or label would show "[key]" or nothing.
    /// </summary>
    [Fact]
    public void EveryTextTheCodeLooksUpByNameIsShippedInEnglish()
    {
        Engine.ResourcesPath = Path.Combine(RepositoryRoot(), "data", "Resources");
        TextStorage.RefreshData();
        TextStorage.Language = Language.English;
        Regex lookup = new Regex(@"\b(?:GetText|TryGetText|ParseAndFormat|TryParseAndFormat|setTextById|parseTextById|onError)\s*\(\s*""(\w+)""\s*[,)]");
        Regex prefixed = new Regex(@"(?:\bonError\s*\(|_error\s*=)\s*\w+\s*\+\s*""(\w+)""");
        string[] keys = Directory.GetFiles(Path.Combine(RepositoryRoot(), "src"), "*.cs", SearchOption.AllDirectories)
            .Select(File.ReadAllText)
            .SelectMany(text => lookup.Matches(text).Select(m => m.Groups[1].Value)
                .Concat(prefixed.Matches(text).SelectMany(m => new[] { SharedTypes.SocialType.SOC_PREFIX_FACEBOOK, SharedTypes.SocialType.SOC_PREFIX_GOOGLE_PLAY }.Select(p => p + m.Groups[1].Value))))
            .Distinct().ToArray();
        Assert.True(keys.Length > 100);
        Assert.Empty(keys.Where(key => !TextStorage.TryGetText(key, out _)));
    }

    /// <summary>
    /// A left-anchored bitmap text that starts at the screen's middle is wrapped by Format before it reaches the
    /// screen's right tenth, as a centred one is before its left tenth: it ran on past the screen's right edge.
    /// </summary>
    [Fact]
    public void FormatWrapsALeftAnchoredTextBeforeTheScreensRightTenth()
    {
        var font = ScriptableObject.CreateInstance<BitmapFont>();
        font.PageMaterials = new[] { new Material((Shader)null) };
        font.Chars = new[] { new BitmapChar { Id = 'a', Size = new Vector2(32f, 32f), XAdvance = 32f }, new BitmapChar { Id = ' ', XAdvance = 32f } };
        var camera = new GameObject("camera").AddComponent<Camera>();
        camera.orthographic = true;
        var text = new GameObject("text");
        text.SetActive(false);
        text.transform.position = new Vector3(0f, 0f, 10f);
        var label = text.AddComponent<BitmapMeshText>();
        label.Font = font;
        label.Text = "aa aa aa aa";
        text.SetActive(true);

        label.Format(camera);

        Assert.Equal("aa aa\naa aa", label.Text);
        UnityEngine.Object.DestroyImmediate(text);
        UnityEngine.Object.DestroyImmediate(camera.gameObject);
    }
}
