/*
 * Tests the engine's frame stepping, data loading and config loading against temporary state. The
 * PlayList test steps quarter-second frames and watches the current clip change as each clip's
 * length runs out. The loader test writes a storage asset into a temporary resources folder and
 * reads a unit back by id, and the config test writes a shipped and a local network config and
 * checks that the local one wins. Each test changes Engine.ResourcesPath only inside try, and
 * restores it and deletes its folder in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Tests that step the engine stand-in's frames share its static state, so they run one at a time.</summary>
    [Collection("Engine")]
    public class EngineTests
    {
        [Fact]
        public void PlayListPlaysItsClipsBackToBackThroughItsCoroutine()
        {
            GameObject go = new GameObject("playlist");
            // Adding PlayList also gives the object an Animation, still without a clip, as the
            // asserts below show.
            PlayList playList = go.AddComponent<PlayList>();
            AnimationClip first = new AnimationClip("first", 0.5f);
            AnimationClip second = new AnimationClip("second", 0.75f);
            // Loop is set on purpose: starting the list sets both clips to Clamp, so each clip
            // plays once before the next.
            first.wrapMode = WrapMode.Loop;
            playList.animationList = new List<AnimationClip> { first, second };
            try
            {
                Animation animation = go.GetComponent<Animation>();
                Assert.NotNull(animation);
                Assert.Null(animation.clip);

                Engine.Step(0.25f); // t = 0.25: Start plays the first clip and waits its length
                Assert.Same(first, animation.clip);
                Assert.True(animation.IsPlaying("first"));
                Assert.Equal(WrapMode.Clamp, first.wrapMode);
                Assert.Equal(WrapMode.Clamp, second.wrapMode);

                Engine.Step(0.25f); // t = 0.5
                Assert.Same(first, animation.clip);

                Engine.Step(0.25f); // t = 0.75: the first clip's 0.5 s are over
                Assert.Same(second, animation.clip);
                Assert.True(animation.IsPlaying("second"));

                Engine.Step(0.25f);
                Engine.Step(0.25f); // t = 1.25
                Assert.Same(second, animation.clip);

                Engine.Step(0.25f); // t = 1.5: the second clip's 0.75 s are over, the list starts again
                Assert.Same(first, animation.clip);
            }
            finally
            {
                // DestroyImmediate removes the object and stops its coroutine before another test
                // steps frames.
                Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void DataLoaderFillsTheStoragesItsPathListNamesFromTheirAssetFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Serialized"));
            // A line starting with // is skipped in the path list, so only UnitStorage is loaded.
            File.WriteAllText(Path.Combine(folder, "Serialized", "_assets_paths.txt"), "// the storages\nUnitStorage\n");
            // m_race is given by name and m_abilities as a list; the first entry, 1, is what
            // AutoAbility returns.
            File.WriteAllText(Path.Combine(folder, "Serialized", "UnitStorage.asset"),
                "{ \"script\": \"UnitStorage\", \"m_items\": [ { \"m_id\": 2, \"m_prefab\": \"Assassin_01\", \"m_attack\": 5, \"m_race\": \"Chaot\", \"m_abilities\": [ 1, -1 ] } ] }");
            string resources = Engine.ResourcesPath;
            Engine.ResourcesPath = folder;
            try
            {
                DataLoader.Run(true);
                UnitData unit = UnitData.Get(2);
                Assert.Equal("Assassin_01", unit.Prefab);
                Assert.Equal(5, unit.BaseAttack);
                Assert.Equal(Veltelix.BattleLogic.UnitRace.Chaot, unit.Race);
                Assert.Equal(1, unit.AutoAbility);
                // The file holds only id 2, so id 1 does not exist.
                Assert.False(UnitData.Exist(1));
            }
            finally
            {
                Engine.ResourcesPath = resources;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NetConfigTakesItsServersFromTheLocalConfigAssetOverTheShippedOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "config"));
            // The shipped config names a work server that the local file's must override.
            File.WriteAllText(Path.Combine(folder, "config", "netConfig.asset"),
                "{ \"script\": \"NetConfig\", \"m_work\": { \"m_address\": \"shipped.example:1\" } }");
            File.WriteAllText(Path.Combine(folder, "config", "localNetConfig.asset"),
                "{ \"script\": \"NetConfig\", \"m_work\": { \"m_address\": \"127.0.0.1:8082\", \"m_backupAddress\": [ \"127.0.0.1:8083\" ], \"m_remoteLog\": false } }");
            string resources = Engine.ResourcesPath;
            Engine.ResourcesPath = folder;
            try
            {
                NetConfig config = NetConfig.Instance;
                Assert.True(config.IsLocal);
                Assert.Equal("127.0.0.1:8082", config.Work.Address);
                Assert.Equal(new[] { "127.0.0.1:8083" }, config.Work.BackupAddress);
                Assert.False(config.Work.RemoteLog);
                // A server the file doesn't name keeps the class's own setting.
                Assert.Equal("stable.game.example:8082", config.Stable.Address);
            }
            finally
            {
                Engine.ResourcesPath = resources;
                Directory.Delete(folder, true);
            }
        }
    }
}
