/*
 * Builds a temporary resources folder with mission, episode and parameter storages, points the
 * engine at it and loads it. It then installs a blank user stats object with mission 1 current,
 * and registers a chest prefab assembled in code under the units path. The prefab's private
 * inspector fields are filled by reflection through Link, including reward boxes whose appearance
 * clips follow the fx_revard0k_[n] naming. Each test builds a dungeon chest state, creates the
 * chest, turns its child parts on and steps engine frames to check when it falls, opens and shows
 * its boxes. Dispose destroys every object made, restores the resources path and deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The chest shown after a battle, made as ArenaMain makes it (ChestBehaviour.createChest) from
    /// the chest prefab the game loads for BattleSettings.ChestPrefab, with its clips, its reward
    /// boxes and a reward setting for each resource, for a chest of the current mission in the
    /// game's data files.
    /// </summary>
    public class ChestTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, named with a GUID without dashes, so repeated or
        /// parallel runs never share asset files; Dispose deletes it recursively.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "chest-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured as a field initializer, before the constructor repoints Engine.ResourcesPath,
        /// so Dispose can put the original path back.
        /// </summary>
        private readonly string m_resources = Engine.ResourcesPath;
        /// <summary>
        /// Every Unity object Dispose must destroy: the prefabs, the shared font and each chest a
        /// test creates.
        /// </summary>
        private readonly List<UnityEngine.Object> m_objects = new List<UnityEngine.Object>();

        public ChestTests()
        {
            // The Serialized subfolder must exist before Asset writes into it, since
            // File.WriteAllText does not create directories.
            Directory.CreateDirectory(Path.Combine(m_folder, "Serialized"));
            // The path list names the storages DataLoader reads, one per line; each named storage
            // gets a matching .asset file below.
            Asset("Serialized/_assets_paths.txt", "GameMissionStorage\nGameEpisodeStorage\nGameParamStorage\n");
            // Mission 1, in episode 1, is the mission made current further down.
            Asset("Serialized/GameMissionStorage.asset",
                "{ \"script\": \"GameMissionStorage\", \"m_items\": [ { \"_internalId\": 1, \"_episodeId\": 1, \"_numberOfKeysForChest\": 3 } ] }");
            Asset("Serialized/GameEpisodeStorage.asset", "{ \"script\": \"GameEpisodeStorage\", \"m_items\": [ { \"_internalId\": 1 } ] }");
            Asset("Serialized/GameParamStorage.asset", "{ \"script\": \"GameParamStorage\" }");
            // Repointed before DataLoader.Run so the loader reads these files rather than the
            // game's own.
            Engine.ResourcesPath = m_folder;
            DataLoader.Run(true);

            // The stats object is given an empty working copy by reflection instead of reading
            // stats.bin, then installed through the static UserStats property, so UserData.Stats
            // has a UserStats to take CurrentMissionId.
            var stats = new DataSync.Base<UserStats>("stats.bin");
            typeof(DataSync.Base<UserStats>).GetField("m_workingCopy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stats, new UserStats());
            typeof(DataSync).GetProperty("UserStats").SetValue(null, stats);
            UserData.Stats.CurrentMissionId = 1;

            // Registered under the same name the prefab object carries, in the units folder, where
            // createChest looks for the chest.
            Engine.AddResource(DataLoader.UNITS_PATH + "eo_army_chest_bind", ChestPrefab());
        }

        public void Dispose()
        {
            // DestroyImmediate removes the objects at once, before the resources path is restored
            // and the folder deleted.
            foreach (UnityEngine.Object o in m_objects)
            {
                UnityEngine.Object.DestroyImmediate(o);
            }
            Engine.ResourcesPath = m_resources;
            Directory.Delete(m_folder, true);
        }

        private void Asset(string path, string text)
        {
            File.WriteAllText(Path.Combine(m_folder, path), text);
        }

        // The prefab's inspector links: a private serialized field of a script.
        private static void Link(object owner, string field, object value)
        {
            // GetField returns null when the name is not a private instance field declared on the
            // owner's own type, and SetValue then throws, so a renamed field fails the test while
            // the prefab is being assembled.
            owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
        }

        /// <summary>
        /// Tracked for Dispose; children made by Part are not tracked, since destroying this object
        /// removes them with it.
        /// </summary>
        private GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            Engine.MakePrefab(go);
            m_objects.Add(go);
            return go;
        }

        private static GameObject Part(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>
        /// Each clip is one second long and stored under its own name, so IsPlaying can ask for it
        /// by that name.
        /// </summary>
        private static Animation Clips(GameObject go, params string[] names)
        {
            var animation = go.AddComponent<Animation>();
            foreach (string name in names)
            {
                animation.AddClip(new AnimationClip(name, 1f), name);
            }
            return animation;
        }

        /// <summary>The chest: its clips, lock bones, key, chains, sound and animation players, and boxes.</summary>
        private GameObject ChestPrefab()
        {
            var chest = Prefab("eo_army_chest_bind");
            var animation = Clips(chest, "fall", "open");
            chest.AddComponent<SoundPlayer>();
            chest.AddComponent<AnimPlayer>();
            var behaviour = chest.AddComponent<ChestBehaviour>();
            Link(behaviour, "m_animComponent", animation);
            Link(behaviour, "m_fallAnimName", "fall");
            Link(behaviour, "m_openAnimName", "open");
            // Three boxes, so a two-reward chest leaves one hidden and a four-reward chest uses
            // all three.
            Link(behaviour, "m_boxesPrefab", BoxesPrefab(3));
            // Each lock bone and the key is an empty child whose transform is linked; the tests
            // later activate every child of the chest.
            foreach (string bone in new[] { "m_lockCenterBone", "m_lockLeftBone", "m_lockLeftTopBone", "m_lockRightBone", "m_lockRightTopBone", "m_key" })
            {
                Link(behaviour, bone, Part(chest, bone).transform);
            }
            foreach (string chain in new[] { "m_chainLeft", "m_chainLeftTop", "m_chainRight", "m_chainRightTop" })
            {
                Link(behaviour, chain, Part(chest, chain).AddComponent<Animation>());
            }
            // RewardSettings is a private nested type, so it is found with NonPublic and made with
            // Activator's nonPublic overload; each resource gets its own default instance.
            Type rewardSettings = typeof(ChestBehaviour).GetNestedType("RewardSettings", BindingFlags.NonPublic);
            foreach (string settings in new[] { "m_goldSettings", "m_etherSettings", "m_heartsSettings", "m_friendPointsSettings", "m_crystalsSettings", "m_etherWindSettings" })
            {
                Link(behaviour, settings, Activator.CreateInstance(rewardSettings, true));
            }
            return chest;
        }

        /// <summary>Reward boxes, each with its appearance clips (box k of n), levitation, glows and labels.</summary>
        private GameObject BoxesPrefab(int count)
        {
            // One font shared by every label, with a single page material; it is tracked on its
            // own because it is not in a prefab's hierarchy.
            var font = ScriptableObject.CreateInstance<BitmapFont>();
            font.PageMaterials = new[] { new Material((Shader)null) };
            m_objects.Add(font);
            var boxes = Prefab("boxes");
            for (int i = 0; i < count; i++)
            {
                var box = Part(boxes, "box" + i);
                var clips = new List<string>();
                // Every box carries the clips for every box count up to count, box k of n named
                // fx_revard0k_[n]; for count 3 that is six clips per box: k=1 of 1, k=1..2 of 2
                // and k=1..3 of 3.
                for (int n = 1; n <= count; n++)
                    for (int k = 1; k <= n; k++)
                        clips.Add(string.Format("fx_revard0{0}_[{1}]", k, n));
                Animation appearance = Clips(box, clips.ToArray());
                // The levitation animation sits on the mesh child, while the appearance clips sit
                // on the box itself, which is the Animation the tests read with GetComponent.
                var mesh = Part(box, "mesh");
                var renderer = mesh.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = new Material((Shader)null);
                var reward = box.AddComponent<ChestRewardBehaviour>();
                Link(reward, "m_meshRenderer", renderer);
                Link(reward, "m_appearance", appearance);
                Link(reward, "m_levitation", mesh.AddComponent<Animation>());
                // Field names are built from the resource name, e.g. FriendPoints gives
                // m_gloryFriendPointsEffect and m_friendPointsLabel, and Heart gives
                // m_gloryHeartEffect and m_heartLabel.
                foreach (string resource in new[] { "Gold", "Ether", "Heart", "FriendPoints", "Crystals", "EtherWind" })
                {
                    Link(reward, "m_glory" + resource + "Effect", Part(box, "glory" + resource));
                    var label = Part(box, resource + "Label").AddComponent<BitmapMeshText>();
                    label.Font = font;
                    Link(reward, "m_" + char.ToLower(resource[0]) + resource.Substring(1) + "Label", label);
                }
            }
            return boxes;
        }

        private static void Steps(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Engine.Step();
            }
        }

        // The chest of a boss battle (FallAndOpen, as ArenaMain.ShowChest starts it), its rewards set
        // as a dungeon's are: it falls, opens when the fall ends, and after the rewards' delay shows
        // one box per reward, each playing its appearance as box k of n; the prefab's third box
        // stays hidden.
        [Fact]
        public void CreateChest_FallAndOpen_FallsOpensAndShowsABoxPerReward()
        {
            // Two rewards, gold and ether, so two of the prefab's three boxes should show.
            var chestState = ChestState.createForDungeon(new List<ChestData.RewardResource.Instance>
            {
                new ChestData.RewardResource.Instance(ChestData.RewardResource.GetResource(SharedTypes.UserResource.GOLD, 50, 50), 50),
                new ChestData.RewardResource.Instance(ChestData.RewardResource.GetResource(SharedTypes.UserResource.ETHER, 20, 20), 20),
            });

            ChestBehaviour chest = ChestBehaviour.createChest(Vector3.zero, Vector3.zero, null, chestState, ChestBehaviour.StartMode.FallAndOpen);
            // Tracked so Dispose destroys the created chest as well as the prefabs.
            m_objects.Add(chest.gameObject);
            // The chest's clips turn its parts on as they play; the stand-in's clips carry no
            // curves, so the test turns them on.
            foreach (Transform part in chest.transform)
            {
                part.gameObject.SetActive(true);
            }
            Animation animation = chest.GetComponent<Animation>();
            // Includes inactive children, in hierarchy order box0, box1, box2, so the array index
            // matches the prefab's box number.
            var boxes = chest.GetComponentsInChildren<ChestRewardBehaviour>(true);

            // One frame starts the fall.
            Engine.Step();
            Assert.True(animation.IsPlaying("fall"));

            // After 41 frames in all the fall has ended and open is playing, but the rewards'
            // delay has not passed, so the first box is still off.
            Steps(40);
            Assert.True(animation.IsPlaying("open"));
            Assert.False(boxes[0].gameObject.activeSelf);

            // At 61 frames the boxes are out: box i plays the clip for box i+1 of 2, that is
            // fx_revard01_[2] and fx_revard02_[2].
            Steps(20);
            Assert.Equal(2, chest.numberOfBoxes);
            for (int i = 0; i < 2; i++)
            {
                Assert.True(boxes[i].gameObject.activeInHierarchy);
                Assert.True(boxes[i].GetComponent<Animation>().IsPlaying(string.Format("fx_revard0{0}_[2]", i + 1)));
            }
            // activeSelf rather than activeInHierarchy, so the check is that the box itself stays
            // off, not only a parent.
            Assert.False(boxes[2].gameObject.activeSelf);
        }

        // A chest with more rewards than the prefab has boxes shows every box of the prefab.
        [Fact]
        public void CreateChest_MoreRewardsThanBoxes_ShowsEveryBox()
        {
            var rewards = new List<ChestData.RewardResource.Instance>();
            // Four identical gold rewards against a prefab of three boxes.
            for (int i = 0; i < 4; i++)
            {
                rewards.Add(new ChestData.RewardResource.Instance(ChestData.RewardResource.GetResource(SharedTypes.UserResource.GOLD, 10, 10), 10));
            }

            ChestBehaviour chest = ChestBehaviour.createChest(Vector3.zero, Vector3.zero, null, ChestState.createForDungeon(rewards), ChestBehaviour.StartMode.FallAndOpen);
            m_objects.Add(chest.gameObject);
            foreach (Transform part in chest.transform)
            {
                part.gameObject.SetActive(true);
            }

            // 61 frames, the point at which the first test sees the boxes shown.
            Steps(61);
            // The count stops at the prefab's three boxes, not the four rewards.
            Assert.Equal(3, chest.numberOfBoxes);
            foreach (var box in chest.GetComponentsInChildren<ChestRewardBehaviour>(true))
            {
                Assert.True(box.gameObject.activeInHierarchy);
            }
        }
    }
}
