/*
 * Drives the end-of-mission sequence as a time-stepped state machine run by the task manager.
 * canHandle adds frame time to _deltaTime, and handleTask runs steps of _processCurrState while
 * that time covers _delayLeft; each step sets the next _state and its delay. The steps show
 * completion messages and ether rewards, plan up to three zones for the leftover blocks with the
 * world's auto builder, and place their blocks one at a time while the camera follows a path
 * through the zone centers. The world then collapses into the boss intro, and the task ends once
 * the story dialog and the battle scene activation have both reported back, switching the world
 * state to Boss.
 */
using System;
using System.Collections.Generic;
using Audio;
using Common;
using Veltelix.Common;
using static GameCore;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Logic
{
    #region WorldAutoCompletionTask class
    
    ///<summary>
    ///	Class that automatically completes the world.
    ///</summary>
    public class WorldAutoCompletionTask : AdventureTask
    {
        #region Types
        
        ///<summary>
        ///	Completion function callback type.
        ///</summary>
        public delegate Boolean CompleteBlock( WorldGridLogic.WorldBlock sBlock, out WorldGridLogic.WorldBlock oBlock );
        
        ///<summary>
        ///	Steps of the auto completion.
        ///</summary>
        public enum State
        {
            NotStarted = 0,
            QuestCompletedCamera = 1,
            QuestCompletedMessage = 2,
            QuestRewardMessage = 3,
            WorldCompletedMessage = 4,
            BonusBlocksMessage = 5,
            AutoActivateBuildings = 6,
            AutoCompleteLogic = 7,
            ChooseNextZone = 8,
            PlacingBlocks = 9,
            CloseZones = 10,
            Collapse = 11,
            WaitForStory = 12,
            Finished = 13,
        }
        
        ///<summary>
        ///	Zones built during the auto completion.
        ///</summary>
        public enum Zone
        {
            First = 1,
            Second = 2,
            Third = 3,
            Done = 4,
        }
        
        #endregion
        
        #region Private class members
        
        /// <summary>
        /// Current step; each case of _processCurrState sets the step that follows it.
        /// </summary>
        private State _state = State.NotStarted;
        /// <summary>
        /// Seconds still to wait before the current step runs. Zero lets the next step run within
        /// the same handleTask call.
        /// </summary>
        private float _delayLeft;
        /// <summary>
        /// Frame time accumulated by canHandle and spent by handleTask. Example: with 0.5 s stored
        /// and a 0.3 s delay, one step runs and 0.2 s carries over toward the next delay.
        /// </summary>
        private float _deltaTime;
        /// <summary>
        /// Zone being planned. It is incremented from First through Second and Third to Done during
        /// planning, so the enum values must stay consecutive.
        /// </summary>
        private Zone _zone = Zone.First;
        private WorldGrid.AutoBuilding _autoBuilder;
        private IEnumerator< WorldGrid.AutoBuilding.Result > _resultEnumerator;
        private IEnumerator< KeyValuePair< WorldGridSharedTypes.GridItemPos, WorldGridLogic.WorldBlock > > _blockEnumerator;
        private EoCameraAutoBuilding _cameraAnimation;
        /// <summary>
        /// Planned zones in build order; ChooseNextZone walks them through _resultEnumerator.
        /// </summary>
        private List< WorldGrid.AutoBuilding.Result > _results = new List< WorldGrid.AutoBuilding.Result >();
        /// <summary>
        /// Starts with the point under the auto-build screen position and then gets one center per
        /// planned zone, so segment i of the camera path leads into zone i.
        /// </summary>
        private List< Vector3 > _cameraPath = new List< Vector3 >();
        /// <summary>
        /// The first zone plays the path's current segment; only later zones advance the path
        /// first.
        /// </summary>
        private Boolean _isFirstRound = true;
        
        // Collapse
        private bool storyDialogWasCompleted;
        /// <summary>
        /// Set by the background tween's completion callback, while storyDialogWasCompleted is set
        /// by the story dialog action. WaitForStory finishes only when both are true, and Collapse
        /// resets both to false.
        /// </summary>
        private bool sceneActivatedForIntro;
        
        #endregion
        
        #region WorldAutoCompletionTask constructor
        
        ///<summary>
        /// WorldAutoCompletionTask constructor.
        ///</summary>
        private WorldAutoCompletionTask()
        {
        }
        
        #endregion
        
        #region Static methods
        
        ///<summary>
        ///	Starts the automatic completion.
        ///</summary>
        public static void start()
        {
            // Adds a new task only when the manager reports none of this type, so repeated calls
            // do not start a second sequence.
            if ( false == Session.TaskManager.hasTaskOfType<WorldAutoCompletionTask>( false ) )
                Session.TaskManager.addTask( new WorldAutoCompletionTask() );
        }
        
        #endregion
        
        #region Properties
        
        protected static bool _executing { get; set; }
        /// <summary>
        /// Backed by a static property, so all instances of this class share the flag. handleTask
        /// and removeTask set it.
        /// </summary>
        public override bool isExecuting { get { return _executing; } set { _executing = value; } }
        
        protected EoCameraAutoBuilding cameraAnimation {
            get { 
                // The double negation uses Unity's object-to-bool conversion, so a destroyed
                // component counts as missing. The component is looked up on the main camera and
                // added only if it is absent.
                if( false == !!_cameraAnimation ) {
                    _cameraAnimation = MetagameGui.MainCamera.GetComponent<EoCameraAutoBuilding>();
                    
                    if( false == !!_cameraAnimation )
                        _cameraAnimation = MetagameGui.MainCamera.gameObject.AddComponent<EoCameraAutoBuilding>();
                }
                return _cameraAnimation;
            }
        }
        
        #endregion
        
        #region Private methods
        
        /// <summary>
        /// Sums the wait before placing, the added camera time and the wait before closing, so a
        /// camera segment spans a zone's whole build. The sum is the same for every zone.
        /// </summary>
        private float _getAutoBuildingDuration( WorldGrid.AutoBuilding.Result data ) {
            return GameParamStorage.mgEffectsParam.autoBuildCameraDurationBeforeAutoBuild +
                GameParamStorage.mgEffectsParam.autoBuildCameraAddDuration +
                GameParamStorage.mgEffectsParam.autoBuildDelayBeforeClosing;
        }
        
        /// <summary>
        /// The first zone is planned by size; the others are planned by the number of blocks to
        /// use.
        /// </summary>
        private WorldGrid.AutoBuilding.AutoBuildType getZoneBuildType() {
            return ( Zone.First == _zone ) ? WorldGrid.AutoBuilding.AutoBuildType.ZoneSize : WorldGrid.AutoBuilding.AutoBuildType.BlocksToUse;
        }
        
        /// <summary>
        /// Returns the block budget for the current zone. Example for Second: 100 blocks with
        /// coefficients 0.2 and 0.4 give bounds 20 and 40, which are passed to Next as 20 and 41.
        /// Third takes all that is left, and Done yields 0.
        /// </summary>
        private Int32 getZoneBuildValue( Int32 totalBlocks ) {
            switch( _zone ) {
            // Takes the param of the last entry in the sorted table, truncated to an integer.
            case Zone.First: return ( Int32 )GameParamStorage.unitDropParam.zoneSizeToLevelCoeff.sortedList[ GameParamStorage.unitDropParam.zoneSizeToLevelCoeff.count - 1 ].param;
            case Zone.Second: {
                    Int32 minValue = ( Int32 )( totalBlocks * GameParamStorage.mgAutoBuild.secondZoneMinC );
                    Int32 maxValue = ( Int32 )( totalBlocks * GameParamStorage.mgAutoBuild.secondZoneMaxC );
                    
                    return SharedTypes.RandomStatic.Next( minValue, maxValue + 1 );
                }
            case Zone.Third: return totalBlocks;
            }
            return 0;
        }
        
        private Boolean _processCurrState()
        {
            switch( _state ) {
            case State.NotStarted:
                EoUIRoot.get<ColliderWindow>().show( UIWindow.WindowMode.NotAnimated, null );
                EoUIRoot.get<MetagamePanel>().hide( UIWindow.WindowMode.Animated );
                EoUIRoot.get<ChatWindow>().hide( UIWindow.WindowMode.Animated );
                
                // The boss prefab is taken straight from the creature resources. It is
                // instantiated at the intro table's boss position, given its skin, turned by -90
                // degrees about its up axis and left inactive, and EtherWorldCore keeps it for
                // later.
                BossData.Unit boss = BossData.Get(UserData.CurrentMission.bossId).GetBossUnit();
                
                // boss object creation
                string unitResourceName = boss.Data.Prefab;
                // cant use GameData.getRes due to missing bundle
                GameObject unitPrefab = GameCore.BundleLoader._assetsLoader.GetCreaturesResource( unitResourceName ).GetResourceObjectByName( unitResourceName ) as GameObject;
                GameObject bossObj = UnityEngine.Object.Instantiate( unitPrefab, IntroBossTable.Instance.bossPosition, Quaternion.identity ) as GameObject;

                bossObj.GetComponent<UnitBehaviour>().SetSkin(boss.Skin);

                bossObj.transform.Rotate(bossObj.transform.up, -90);
                bossObj.SetActive(false);

                // Reduce auto-loot delay for quest completion
                LootManager.setAutoLootDelay( GameParamStorage.mgEffectsParam.questCompletedAutoLootDelay );

                var anims = IntroBossTable.Instance.GetBossAnimsByKey(BossData.Get(UserData.CurrentMission.bossId).IntroAnimationName);

                var preloadList = new List<string>();
                foreach (var anim in anims) {
                    if (!String.IsNullOrEmpty(anim.effectPrefabName)) {
                        preloadList.Add(anim.effectPrefabName);
                    }
                    if (!String.IsNullOrEmpty(anim.addEffectPrefabName)) {
                        preloadList.Add(anim.addEffectPrefabName);
                    }
                }

                EtherWorldCore.SetBossObj( bossObj );
                Weather.instance.gameObject.SetActive( false );
                EoUIRoot.fireEvent( EoUIRoot.EVT_QUEST_COMPLETED_EVENT );

                // Sets a fallback center of (10, 10, 0) only when none was recorded.
                if( !MetagameLocation.LastZoneCenter.HasValue )
                    MetagameLocation.LastZoneCenter = new Vector3( 10, 10 );
                
                // Chooses the route. An incomplete main quest shows the world-completed message.
                // If the quest ether was not yet granted, the sequence goes through the camera,
                // reward and bonus steps. Otherwise building activation starts after the start
                // delay.
                if( false == UserData.IsMainQuestComplete ) {
                    _delayLeft = GameParamStorage.mgEffectsParam.questCompletedCameraDelay;
                    _state = State.WorldCompletedMessage;
                } else if( false == UserData.CurrentMissionData.GotQuestEther ) {
                    _delayLeft = GameParamStorage.mgEffectsParam.questCompletedCameraDelay;
                    _state = State.QuestCompletedCamera;
                } else {
                    _delayLeft = GameParamStorage.mgEffectsParam.autoBuildDelayBeforeStaring;
                    _state = State.AutoActivateBuildings;
                }
                break;
            case State.QuestCompletedMessage:
                // Grants the quest ether to both the stats and the mission total, and sets
                // GotQuestEther so a later run of this task takes the route without the reward.
                Int32 addedEther = UserData.QuestEtherReward;
                UserData.CurrentMissionData.EtherEarned += addedEther;
                UserData.Stats.IncrResource( SharedTypes.UserResource.ETHER, addedEther );
                UserData.CurrentMissionData.GotQuestEther = true;
                
                String message = TextStorage.ParseAndFormat( "QuestReward_Format", UserData.QuestEtherReward.ToString() );
                EoUIRoot.get<WowTextEffect>().show( WowTextEffect.Mode.QuestCompleted, message, Color.white );
                SoundManager.Singleton.PlaySoundOneShot( MgSound.LOCATION_COMPLETE );
                
                _delayLeft = GameParamStorage.mgEffectsParam.bonusBlocksMessageDelay;
                _state = State.BonusBlocksMessage;
                break;
                
            case State.WorldCompletedMessage:
                EoUIRoot.get<WowTextEffect>().show( WowTextEffect.Mode.AutoBuilding, TextStorage.GetText( "WorldCompleted_Message" ), Color.white );
                
                _delayLeft = GameParamStorage.mgEffectsParam.autoBuildDelayBeforeStaring;
                _state = State.AutoActivateBuildings;
                break;
                
            case State.BonusBlocksMessage:
                Int32 bonusBlocks = UserData.CurrentMissionData.MaxSize - UserData.CurrentMissionData.CurrSize;
                Single bonusCoeff = UserData.CurrentMission.leftOverBlocksCoeff;

                _delayLeft = GameParamStorage.mgEffectsParam.autoBuildDelayBeforeStaring;
                _state = State.AutoActivateBuildings;
                break;
            case State.QuestCompletedCamera:
                // Enables the camera component and moves it from the point under the auto-build
                // screen position to a fixed world point, playing that single segment for the
                // configured duration.
                cameraAnimation.enabled = true;
                
                cameraAnimation.MoveAlongPath( EoCameraAutoBuilding.PathType.MainQuest, new Vector3[]{
                    MetagameGui.MainCamera.GetWorldPosAtScreenPos( GameParamStorage.mgEffectsParam.autoBuildZoneScreenPosition ),
                    new Vector3( 25, 0, 11 )
                }, GameParamStorage.mgEffectsParam.autoBuildZoneScreenPosition );
                cameraAnimation.PlayCurrentSegment( GameParamStorage.mgEffectsParam.questCompletedCameraDuration );
                
                _delayLeft = GameParamStorage.mgEffectsParam.questCompletedMessageDelay;
                _state = State.QuestCompletedMessage;
                break;
            case State.AutoActivateBuildings:
                // When activation returns true, the next step waits the activation delay;
                // otherwise it runs in the same handleTask call.
                if( MetagameLocation.WorldGrid.BuildingManager.AutoActivate() )
                    _delayLeft = GameParamStorage.mgEffectsParam.autoBuildAutoActivateBuildingsDelay;
                else _delayLeft = 0;
                
                _state = State.AutoCompleteLogic;
                break;
            case State.AutoCompleteLogic:
                _autoBuilder = MetagameLocation.GetAutoBuilder();
                
                // Leftover blocks scaled by the mission coefficient and truncated. Example: max
                // 50, current 30 and coefficient 1.5 give 30 blocks.
                Int32 leftBlocks = ( Int32 )(( UserData.CurrentMissionData.MaxSize - UserData.CurrentMissionData.CurrSize ) * UserData.CurrentMission.leftOverBlocksCoeff );
                
                Vector3 etherCenter = MetagameGui.MainCamera.GetWorldPosAtScreenPos( GameParamStorage.mgEffectsParam.autoBuildZoneScreenPosition );
                _cameraPath.Add( etherCenter );
                
                // Plans every zone before any block is placed. Each pass advances _zone, so the
                // loop runs at most three times.
                while( Zone.Done != _zone ) {
                    Int32 zoneValue = getZoneBuildValue( leftBlocks );
                    // A first zone larger than the remaining blocks is skipped, and its budget is
                    // recomputed as a second zone. Example: a first-zone size of 40 with 30 blocks
                    // left moves straight to Second.
                    if( zoneValue > leftBlocks && Zone.First == _zone ) {
                        _zone = Zone.Second;
                        zoneValue = getZoneBuildValue( leftBlocks );
                    }
                    
                    // The first zone passes the remaining blocks and its size. Later zones pass
                    // their budget with Int32.MaxValue as the second value.
                    WorldGrid. AutoBuilding.Result zoneResult = _autoBuilder.Next( getZoneBuildType(),
                    ( Zone.First == _zone ) ? leftBlocks : zoneValue,
                    ( Zone.First == _zone ) ? zoneValue : Int32.MaxValue,
                    true );
                    // A null result plans nothing for this zone: no block count is subtracted and
                    // no camera point is added, which keeps path segments matched to results.
                    if( null != zoneResult ) {
                        _results.Add( zoneResult );
                        leftBlocks -= zoneResult.count;
                        _cameraPath.Add( zoneResult.worldCenter );
                    }
                    
                    ++_zone;
                }
                
                // The whole camera path is handed over once; ChooseNextZone then plays it one
                // segment per zone.
                cameraAnimation.MoveAlongPath( EoCameraAutoBuilding.PathType.AutoBuilding, _cameraPath.ToArray(), GameParamStorage.mgEffectsParam.autoBuildZoneScreenPosition );
                _resultEnumerator = _results.GetEnumerator();
                _state = State.ChooseNextZone;
                break;
            case State.ChooseNextZone:
                MetagameLocation.WorldGrid.BuildingManager.AutoActivate();
                
                // Each zone waits the pre-build delay before its first block. Outline updates and
                // zone closing stay switched off until CloseZones turns them back on.
                if( _resultEnumerator.MoveNext() ) {
                    _state = State.PlacingBlocks;
                    _delayLeft = GameParamStorage.mgEffectsParam.autoBuildCameraDurationBeforeAutoBuild;
                    _blockEnumerator = _resultEnumerator.Current.blocks.GetEnumerator();
                    
                    if( !_isFirstRound )
                        cameraAnimation.PathNextSegment();
                    _isFirstRound = false;
                    cameraAnimation.PlayCurrentSegment( _getAutoBuildingDuration( _resultEnumerator.Current ) );
                    
                    MetagameLocation.SetOutlineUpdated( false );
                    MetagameLocation.SetZonesClosable( false );
                } else {
                    // With no zones left, the mission is marked auto-completed and the outline is
                    // refreshed before the collapse step.
                    UserData.CurrentMissionData.AutoCompleted = true;
                    _state = State.Collapse;
                    
                    MetagameLocation.SetOutlineUpdated( true );
                    MetagameLocation.InvalidateOutline();
                }
                break;
            case State.PlacingBlocks:
                // Places one block per step, with the per-block delay between blocks. Each block
                // credits the mission's leftover-block ether reward to both the stats and the
                // mission total.
                if( _blockEnumerator.MoveNext() ) {
                    KeyValuePair< WorldGridSharedTypes.GridItemPos, WorldGridLogic.WorldBlock > tile = _blockEnumerator.Current;
                    _delayLeft = GameParamStorage.mgEffectsParam.autoBuildBlockDelay;
                    MetagameLocation.AddWorldBlock( tile.Key.X, tile.Key.Y, tile.Value, WorldGridSharedTypes.AddGridItemCause.Auto );
                    MetagameLocation.PlayAutoBuildingEffect( tile.Key.X, tile.Key.Y );
                    
                    // play sound
                    SoundManager.Singleton.PlaySoundOneShot( MgSound.AUTOBUILDING_BLOCK );

                    // add ether to total earned ether value
                    var altEther = UserData.CurrentMission.leftOverBlockEtherReward;
                    UserData.Stats.IncrResource( SharedTypes.UserResource.ETHER, altEther );
                    UserData.CurrentMissionData.EtherEarned += altEther;
                } else {
                    // After the zone's last block, shows the auto-building message and waits
                    // before CloseZones.
                    _delayLeft = GameParamStorage.mgEffectsParam.autoBuildDelayBeforeClosing;
                    String text = TextStorage.GetText( "AutoBuilding_Message" );
                    EoUIRoot.get<WowTextEffect>().show( WowTextEffect.Mode.AutoBuilding, text, Color.white, GameParamStorage.mgEffectsParam.autoBuildMessageDelay );
                    _state = State.CloseZones;
                }
                break;
            case State.CloseZones:
                
                MetagameLocation.SetOutlineUpdated( true );
                MetagameLocation.InvalidateOutline();
                MetagameLocation.SetZonesClosable( true );
                _state = State.ChooseNextZone;
                // Returns to ChooseNextZone after the between-zones delay, which moves on to the
                // next planned zone or to the collapse.
                _delayLeft = GameParamStorage.mgEffectsParam.autoBuildDelayBetweenZones;
                break;

            case State.Collapse:
                
                // Stays in Collapse while ether or units are still uncollected. handleTask stops
                // its loop here and, because _delayLeft is zero, retries on its next call.
                if ( LootManager.EtherNotCollected > 0 || LootManager.UnitsNotCollected > 0 )  {
                    return false;
                }

                var maxZoneSize = MetagameLocation.GetMaxSizeOfIsland();
                var mgEffectsParam = GameParamStorage.mgEffectsParam; // short-cut
                
                // Orders the three cameras by depth; lower depth renders first, so the bubble
                // camera draws first and the main camera last.
                MetagameGui.MainCamera.UnitBubbleCamera.depth = -3;
                MetagameGui.MainCamera.SecondCamera.depth = -2;
                MetagameGui.MainCamera.camera.depth = -1;
              
                storyDialogWasCompleted = false;
                sceneActivatedForIntro = false;
                
                Transform cameraTr = Camera.main.transform;
                GameObject isle = EtherWorldCore.TranslateWorldToIntroSpace();

                MetagameGui.MainCamera.IntroAutoCompleteZomeOutOnIsland(isle, maxZoneSize);

                GameObject bgr = UnityEngine.Object.Instantiate(IntroBossTable.Instance.background, cameraTr.position, cameraTr.rotation) as GameObject;
                
                MetagameGui.MainCamera.Enabled = false;
                MetagameGui.MainCamera.isBeingAnimated = false;

                bgr.transform.parent = cameraTr.transform;
                bgr.transform.localPosition = BossIntroTask.BACKGROUND_POS;

                MgSphereController globe = UnityEngine.Object.Instantiate( IntroBossTable.Instance.globe, EtherWorldCore.GetIsland().transform.position, Quaternion.identity ) as MgSphereController;

                globe.transform.parent = EtherWorldCore.GetIsland().transform;

                // The globe starts at initialSphereSize scaled by maxZoneSize over finalSphereSize
                // and tweens up to maxZoneSize. Example: initial 0.5, final 10 and max 20 give a
                // start scale of 1 that grows to 20.
                globe.transform.localScale = mgEffectsParam.initialSphereSize * (maxZoneSize / mgEffectsParam.finalSphereSize) * Vector3.one;
                MeshRenderer globeMesh = globe.sphereRenderer;

                // Get the alpha value from the container's material, because it's currently "active".
                Color globeColor = globeMesh.material.color;
                globeMesh.material.color = new Color( globeColor.r, globeColor.g, globeColor.b, mgEffectsParam.initialSphereAlpha );

                MeshRenderer bgRenderer = bgr.GetComponent<MeshRenderer>();

                Color bgrColor = bgRenderer.material.color;
                bgRenderer.material.color = new Color( bgrColor.r, bgrColor.g, bgrColor.b, mgEffectsParam.backgroundInitialAlpha );
                
                TgTween.ScaleTo( globe.transform, maxZoneSize * Vector3.one, mgEffectsParam.sphereSpawnDuration, mgEffectsParam.sphereSpawnDelay, false, mgEffectsParam.sphereAnimationCurve );
                TgTween.ValueTo( globeMesh,   "material.color.a", mgEffectsParam.finalSphereAlpha,       mgEffectsParam.sphereAlphaDuration,    mgEffectsParam.sphereAlphaDelay,    false,  mgEffectsParam.sphereAlphaAnimationCurve );
                // When the background fade ends, the battle scene objects are activated for the
                // intro and sceneActivatedForIntro is set, which is one of the two conditions
                // WaitForStory checks.
                TgTween.ValueTo( bgRenderer,  "material.color.a", mgEffectsParam.backgroundFinalAlpha,    mgEffectsParam.backgroundDuration,     mgEffectsParam.backgroundDelay,     false,  null,   null, null, () => {
                    LoadSceneTask.ManageBattleSceneObjects( LoadSceneTask.BATTLE_SCENE_ACTION.BSC_ACTIVATE_FOR_INTRO );
                    sceneActivatedForIntro = true;
                } );

                GameObject groundFx = UnityEngine.Object.Instantiate(IntroBossTable.Instance.groundFx, IntroBossTable.Instance.bossPosition, Quaternion.identity) as GameObject;

                // particle effect creation. Will be deleted along with terrain: retagging needed.
                Common.GoHelper.tagForMetagame(groundFx, true);
                groundFx.SetActive(false);

                EtherWorldCore.setSphereObj(globe);
                EtherWorldCore.setBgr(bgr);
                EtherWorldCore.setGroundFx(groundFx);

                // The boss quest is the last entry of the mission's quest line.
                int bossQuestId = UserData.CurrentMission.questLine[UserData.CurrentMission.questLine.Count-1];

                System.Action action = () => {
                    EoUIRoot.get<MetagamePanel>().hide(UIWindow.WindowMode.Animated);
                    storyDialogWasCompleted = true;
                };
                float actionDelay = mgEffectsParam.storyDialogDelay;

                // no such thing as "replayed" boss fight, so boss quest story wont be skipped if showStoryDialogOnce is set
                if (UserData.ReplayCurrentMission && UserData.CurrentMission.showStoryDialogsOnce) {
                    action();
                } else {
                    EtherGUI.LogicTasksWrap.queueStoryDialogMessageTask(bossQuestId, StoryDialogMessageTask.Type.QuestDebriefingStory, actionDelay, action);
                }

                MetagameLocation.CollapseWorld();
            
                var cameraShakeDelta = mgEffectsParam.cameraShake.delay + mgEffectsParam.cameraShake.duration;

                
                mgEffectsParam.cameraShake.Action();

                float eta = mgEffectsParam.cameraMoveDelay + mgEffectsParam.autoBuildZoomOutDuration;
                float etaSphere = mgEffectsParam.sphereSpawnDelay + mgEffectsParam.sphereSpawnDuration;
                float etaSphereAlpha = mgEffectsParam.sphereAlphaDelay + mgEffectsParam.sphereAlphaDuration;
                float etaMilestoneCollapse = MetagameLocation.GetCollapseTime() + GameParamStorage.mgEffectsParam.collapseDelayBeforeStarting;
                float etaShake = cameraShakeDelta;
                float etaBgrHide = mgEffectsParam.backgroundDelay + mgEffectsParam.backgroundDuration;

                SoundManager.Singleton.PlaySoundOneShot( MgSound.AUTOBUILDING_COLLAPSE );

                // Waits for the longest of the effect timings, so WaitForStory starts only after
                // all of them. Example: a 3 s zoom, 2 s dialog delay and 4 s collapse give a 4 s
                // wait.
                _delayLeft = Mathf.Max( eta, actionDelay, etaSphere, etaSphereAlpha, etaMilestoneCollapse, etaShake, etaBgrHide);

                _state = State.WaitForStory;
                break;

            case State.WaitForStory:
                EoUIRoot.get<ColliderWindow>().hide(UIWindow.WindowMode.NotAnimated);

                // Stays on this step, checking once per handleTask call, until both the story
                // dialog action and the background tween callback have run.
                if (storyDialogWasCompleted && sceneActivatedForIntro) {
                    _state = State.Finished;
                } else {
                    _state = State.WaitForStory;
                }
                break;
            case State.Finished:
                EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.Boss);
                // Returning true ends handleTask with true. The Boss world state also makes
                // canHandle fail from then on.
                return true;
            }
            
            return false;
        }
        
        #endregion
        
        #region Class methods
        
        ///<summary>
        ///	Whether the task can be handled.
        ///</summary>
        public override bool canHandle()
        {
            if( false == base.canHandle() )
                return false;
            
            if( EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Building )
                return false;
            // Time accumulates only while the base checks pass and the world is in the Building
            // state, so waits pause otherwise.
            _deltaTime += Time.deltaTime;
            return _deltaTime >= _delayLeft;
        }
        
        ///<summary>
        ///	Processes a task.
        ///</summary>
        override public Boolean handleTask()
        {
            isExecuting = true;
            
            // Runs as many steps as the stored time pays for in one call, subtracting each delay.
            // _delayLeft is cleared first, so a step whose case sets no new delay can run again
            // right away.
            while( _deltaTime >= _delayLeft ) {
                _deltaTime -= _delayLeft;
                _delayLeft = 0;
                
                // A true result means Finished was reached; true is returned while isExecuting
                // stays set, and removeTask clears it. The loop also breaks after Collapse or
                // WaitForStory steps, so those run at most once per call.
                if( _processCurrState() )
                    return true;
                
                // special cases to introduce delay
                if (_state == State.WaitForStory || _state == State.Collapse)
                    break;
            }
            
            isExecuting = false;
            return false;
        }
        
        ///<summary>
        ///	Removing the task for Task Manager. The shared executing flag goes with it, also when a
        /// step failed, so that the next mission's completion runs.
        ///</summary>
        public override void removeTask()
        {
            base.removeTask();
            isExecuting = false;
        }
        
        #endregion
    }
    
    #endregion
    
}
