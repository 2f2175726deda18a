/*
 * Stages a boss introduction in one call to handleTask, using assets looked up by a key from
 * IntroController. It hides the background, activates battle scene objects, gives the holder
 * object a camera Animation clip and an IntroAnimator, and places the ground effect. It then uses
 * the animator's DelayedInvoke to schedule the boss's appearance, with its queued animations and
 * effects, the ground effect, and the hiding of a ColliderWindow. The delegate passed to
 * PlayCameraAnimation shows the BossWindow. The executing flag is static, so every instance shares
 * it, and handleTask returns true, so TaskManager removes the task after that single pass.
 */
using System.Collections;
using UnityEngine;

using Veltelix.Battle;
using Common;
using Veltelix.Common;

namespace Logic
{
    public class BossIntroTask : AdventureTask
    {
        GameObject bossObject;
        GameObject gameObjHolder;
        GameObject sphereObject;
        GameObject groundFxObject;
        GameObject bgrObject;

        /// <summary>
        /// Static, so isExecuting reads and writes one value shared by every BossIntroTask
        /// instance.
        /// </summary>
        static bool _executing { get; set; }

        /// <summary>
        /// Set at the start of handleTask; the scheduled bossAppear delegate reads this field when
        /// it runs, not when it is created.
        /// </summary>
        string key;

        public BossIntroTask(GameObject bossObject, GameObject gameObjHolder, GameObject sphereObject, GameObject groundFxObject, GameObject bgrObject)
        {
            this.bossObject = bossObject;
            this.gameObjHolder = gameObjHolder;
            this.sphereObject = sphereObject;
            this.groundFxObject = groundFxObject;
            this.bgrObject = bgrObject;
        }

        public override bool isExecuting
        {
            get
            {
                return _executing;
            }
            set
            {
                _executing = value;
            }
        }

        public override bool canHandle()
        {
            return base.canHandle();
        }

        /// <summary>
        /// Shows the boss and queues Idle, Attack and Attack2 on a new AnimQueue; only the final
        /// Idle is pushed with true.
        /// </summary>
        private void ActBoss()
        {
            bossObject.SetActive(true);

            var ap = bossObject.AddComponent<AnimQueue>();
            ap.push(UnitAnim.Idle, false);
            ap.push(UnitAnim.Attack, false);
            ap.push(UnitAnim.Attack2, false);
            ap.push(UnitAnim.Idle, true);
        }
        /// <summary>
        /// The do-while yields at least one frame before checking isPlaying, so the callback never
        /// runs in the same frame even if the animation has already stopped.
        /// </summary>
        private IEnumerator WaitForAnimation(System.Action callback, Animation animation)
        {
            do
            {
                yield return null;
            } while (animation.isPlaying);

            callback();
        }

        public static readonly string METAGAME_TEMP_OBJECT = "METAGAME TEMP";
        public static readonly string BOSS_INTRO_ANIMATION = "camera_boss_intro_animation";
        public static readonly Vector3 CAMERA_DIR_FWD = new Vector3(1, -0.1f, 0);
        public static readonly Vector3 CAMERA_DIR_UP = new Vector3(0.1f, 1, 0);
        public static readonly Vector3 CAMERA_POS = new Vector3(30, 10, 0);
        public static readonly Vector3 BOSS_POS = new Vector3(12, 0, 0);
        public static readonly Vector3 CAMERA_ROT = new Vector3(7, 90, 0);
        /// <summary>
        /// Placement used for effects whose table entry asks for the receiver instead of the boss.
        /// </summary>
        public static readonly Vector3 RECEIVER_POS = new Vector3(-12, 0, 0);
        public static readonly Vector3 RECEIVER_ROT = new Vector3(0, 90, 0);
        public static readonly Vector3 BACKGROUND_POS = new Vector3(0, 0, 60);
        public static readonly string INTRO_LAYER = "unit_sphere";


        public override bool handleTask()
        {
            isExecuting = true;
            key = IntroController.getCurrentAnimKeyOrDefault();

            // Hidden before the battle scene objects are activated.
            bgrObject.SetActive(false);

            LoadSceneTask.ManageBattleSceneObjects(LoadSceneTask.BATTLE_SCENE_ACTION.BSC_ACTIVATE);

            // The clip may be null; it is only added to the Animation when present, but it is
            // assigned as the default clip either way.
            AnimationClip clip = IntroBossTable.Instance.GetClipByKey(key);

            Animation animation = gameObjHolder.AddComponent<Animation>();
            if (clip != null)
                animation.AddClip(clip, clip.name);
            animation.clip = clip;

            var anim = gameObjHolder.AddComponent<IntroAnimator>();
            anim.islandCameraHolder = gameObjHolder;
            anim.bossObject = bossObject;
            groundFxObject.transform.position = IntroBossTable.Instance.GetGroundFxPositionByKey(key);
            groundFxObject.transform.localScale = IntroBossTable.Instance.GetGroundFxScaleByKey(key);

            // Registers the animator globally before any scheduled delegate runs.
            EtherWorldCore.setIntroAnimator(anim);

            var aPlayer = bossObject.GetComponent<AnimPlayer>();
            // A fresh AnimQueue is registered globally; bossAppear later pushes every configured
            // animation into this same queue.
            var animPlayer = bossObject.AddComponent<AnimQueue>();
            EtherWorldCore.SetAnimQ(animPlayer);

            GameObject prnt = null;
            // With a helper clip, a new parent object is created at the boss position and the boss
            // is reparented to it, so the helper animation moves the parent while the boss keeps
            // its offset. From then on the boss's local position and rotation are relative to this
            // parent.
            if (IntroBossTable.Instance.GetHelperClipByKey(key) != null)
            {
                prnt = new GameObject();
                prnt.transform.position = bossObject.transform.position;
                bossObject.transform.parent = prnt.transform;
                Animation anim2 = prnt.AddComponent<Animation>();
                anim2.clip = IntroBossTable.Instance.GetHelperClipByKey(key);
                anim2.Play();
            }

            anim.PlayCameraAnimation(
              delegate
              {
                  // Replaying a mission whose story dialogs are shown once opens the BossWindow
                  // directly; otherwise a BossIntro story dialog for the current boss is queued,
                  // and its callback opens the window.
                  if (UserData.ReplayCurrentMission && UserData.CurrentMission.showStoryDialogsOnce)
                  {
                      EoUIRoot.get<BossWindow>().show(UIWindow.WindowMode.Animated);
                  }
                  else
                  {
                      StoryDialogMessageTask.addTask(UserData.CurrentMission.bossId, StoryDialogMessageTask.Type.BossIntro, 0, () =>
                      {
                          EoUIRoot.get<BossWindow>().show(UIWindow.WindowMode.Animated);
                      });
                  }
              }
            );

            System.Action appear = delegate
            {
                groundFxObject.SetActive(true);
            };
            // Runs after the start delay from the table: it activates the boss and, for each
            // configured animation, pushes that animation followed by an Idle pushed with true.
            // For example, entries [Attack, Cast] queue Attack, Idle, Cast, Idle.
            System.Action bossAppear = delegate
            {
                bossObject.SetActive(true);

                BossData.Unit bossUnit = BossData.Get(UserData.CurrentMission.bossId).GetBossUnit();
                foreach (var cAnim in IntroBossTable.Instance.GetBossAnimsByKey(key))
                {
                    // Only used when an entry has no effect prefabs: attack and cast kinds then
                    // get the special ability's caster effect.
                    bool shouldWaitForCasting = cAnim.animation == UnitAnim.Attack ||
                                                cAnim.animation == UnitAnim.Attack2 ||
                                                cAnim.animation == UnitAnim.Attack3 ||
                                                cAnim.animation == UnitAnim.Cast ||
                                                cAnim.animation == UnitAnim.Cast2;

                    // Declared inside the loop, so each delayed closure captures its own position
                    // and rotation, not values from later entries.
                    Vector3? position1 = null;
                    Quaternion? rotation1 = null;
                    Vector3? position2 = null;
                    Quaternion? rotation2 = null;

                    if (string.IsNullOrEmpty(cAnim.effectPrefabName) && string.IsNullOrEmpty(cAnim.addEffectPrefabName))
                    {
                        // Cast effect
                        if (shouldWaitForCasting)
                        {
                            // Placed at the boss's local position and rotation at the moment
                            // bossAppear runs.
                            BattleEffect.Instantiate(AbilityData.Get(bossUnit.Data.SpecialAbility).CasterEffect,
                                bossObject.transform.localPosition, bossObject.transform.localRotation, Vector3.one, 1.0f, "Default");
                        }

                        animPlayer.push(cAnim.animation, false);
                        animPlayer.push(UnitAnim.Idle, true);
                    }
                    else
                    {
                        animPlayer.push(cAnim.animation, false);
                        animPlayer.push(UnitAnim.Idle, true);

                        if (!string.IsNullOrEmpty(cAnim.effectPrefabName))
                        {
                            if (cAnim.playReceiver)
                            {
                                position1 = RECEIVER_POS;
                                rotation1 = Quaternion.Euler(RECEIVER_ROT);
                            }
                            else
                            {
                                // Read when bossAppear runs, so the effect appears where the boss
                                // was then, even if the helper animation has moved the parent by
                                // the time the effect fires.
                                position1 = bossObject.transform.localPosition;
                                rotation1 = bossObject.transform.localRotation;
                            }

                            if (position1.HasValue && rotation1.HasValue)
                            {
                                // The delay is effectTime counted from when bossAppear runs, not
                                // from the start of handleTask.
                                anim.DelayedInvoke(delegate
                                {
                                    BattleEffect.Instantiate(cAnim.effectPrefabName, position1.Value, rotation1.Value, Vector3.one, 1.0f, "Default");
                                }, cAnim.effectTime);
                            }
                        }

                        // The second effect is independent of the first: an entry may have either,
                        // both, or, in the branch above, neither.
                        if (!string.IsNullOrEmpty(cAnim.addEffectPrefabName))
                        {
                            if (cAnim.addPlayReceiver)
                            {
                                position2 = RECEIVER_POS;
                                rotation2 = Quaternion.Euler(RECEIVER_ROT);
                            }
                            else
                            {
                                position2 = bossObject.transform.localPosition;
                                rotation2 = bossObject.transform.localRotation;
                            }

                            if (position2.HasValue && rotation2.HasValue)
                            {
                                // Uses addEffectTime, counted from when bossAppear runs, like the
                                // first effect.
                                anim.DelayedInvoke(delegate
                                {
                                    BattleEffect.Instantiate(cAnim.addEffectPrefabName, position2.Value, rotation2.Value, Vector3.one, 1.0f, "Default");
                                }, cAnim.addEffectTime);
                            }
                        }
                    }
                }
            };
            {
                // The ColliderWindow is shown immediately and hidden one second after the ground
                // effect appears; with a ground effect delay of 2.5, the effect shows at 2.5 and
                // the window hides at 3.5. The boss start time is scheduled separately and need
                // not come before either.
                System.Action top = delegate
                {
                    EoUIRoot.get<ColliderWindow>().hide(UIWindow.WindowMode.NotAnimated);
                };
                EoUIRoot.get<ColliderWindow>().show(UIWindow.WindowMode.NotAnimated);
                anim.DelayedInvoke(bossAppear, IntroBossTable.Instance.GetStartTimeByKey(key));
                anim.DelayedInvoke(appear, IntroBossTable.Instance.GetGroundFxDelayByKey(key));
                anim.DelayedInvoke(top, IntroBossTable.Instance.GetGroundFxDelayByKey(key) + 1.0f);
            }

            // Shown immediately, at the same time the camera animation starts.
            EoUIRoot.get<WowTextEffect>().show(WowTextEffect.Mode.MgBoss, Veltelix.Common.TextStorage.GetText("MgBoss_Message"), Color.white, 0f, 0f);

            // All remaining work happens in scheduled delegates after this returns, so the flag is
            // already false while the intro plays.
            isExecuting = false;
            return true;
        }
    }
}
