/*
 * Turns game events into Facebook Open Graph actions and posts world screenshots to the player's
 * feed. InitEvents subscribes handler methods to the global event system. Each handler checks the
 * event's Open Graph ids, builds a fresh parameter dictionary keyed by ObjectType names, and
 * passes it to PublishAction, or first to PublishActionWithPicture, which looks up an object
 * picture and may add a rewritten image URL before publishing. PublishAction adds the locale,
 * posts to a namespaced graph path and reports failures to ErrorLog. World sharing runs
 * ShareWorldImage, then an upload task, then onWorldImageUploaded, and any failing step goes
 * through onWorldSharingFailed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Ether.Events;
using Logic;
using Veltelix.Common;
using Veltelix.Battle;
using static Kontagent;
using EtherGUI;

namespace Social {
	/// <summary>
	/// Keeps one Facebook plugin reference, captured at construction, and sends every publish
	/// through it.
	/// </summary>
	public class FBOpenGraph {
		/// <summary>
		/// Member names are sent verbatim through ToString as the action part of the graph path, so
		/// renaming one changes the action Facebook receives. For example, shared_honor_points in
		/// live mode posts to me/eoliveapp:shared_honor_points.
		/// </summary>
		public enum ActionType {
			complete,
			find,
			earn,
			unlock,
			win,
			have,
			unwrap,
			fuse,
			excellent_fuse,
            invade,
			defend,
			open,
			defeat,
			revenge,
			beat,
			made,
			shared_honor_points
		}

		/// <summary>
		/// Member names are used through ToString as parameter keys, so renaming one changes the
		/// key sent with every action that uses it.
		/// </summary>
		public enum ObjectType {
			mission,
			creature,
			achievment,
			zone,
			battle,
			episode,
			boss,
			chest,
			player,
			profile,
			passive_ability,
            world
		}
		
		/// <summary>
		/// Replaces the mission object name as the key for mission actions in the developer
		/// namespace.
		/// </summary>
		private const string 	ACT_STR = "act";
		/// <summary>
		/// Marks an action as explicitly shared by the player; only OnWinFBProfile and
		/// ShareCreature set it.
		/// </summary>
		private const string 	SHARING_FLAG = "fb:explicitly_shared";
		
		/// <summary>
		/// Folder names written into picture URLs by PublishActionWithPicture, which chooses among
		/// them for the find, fuse and defeat actions.
		/// </summary>
		private const string 	FOLER_FIND = "creature_new";
		private const string	FOLDER_CREATURE = "creature";
		private const string	FOLDER_CREATURE_BOSS = "creature_boss";
		private const string 	FOLDER_CREATURE_ENHANCE = "creature_enhance";
		private const string 	FOLDER_CREATURE_EXCELLENT_ENHANCE = "creature_excellent_enhance";
		
		/// <summary>
		/// Prefixes for every action name; appNamespace picks one from LiveApp.
		/// </summary>
		private const string	NAMESPACE_DEV = "eodeveloper";
		private const string	NAMESPACE_LIVE = "eoliveapp";
		
		/// <summary>
		/// Static and public but written by the constructor, so it stays false until Instance is
		/// first read, unless something else writes it; it decides the namespace for every publish.
		/// </summary>
		public static bool		LiveApp = false;
		
		private FacebookSocialPlugin fb_plugin;
		
		public FBOpenGraph() {
			// Precondition: the plugin under the "fb" prefix must be a FacebookSocialPlugin,
			// because the as-cast otherwise leaves fb_plugin null and every publish dereferences
			// it.
			fb_plugin = GameCore.Session.SocialManager.GetSocilaPluginByPrefix("fb") as FacebookSocialPlugin;
			// Dev and Stable builds use the developer namespace, while ProdLike and Prod use the
			// live one; a value not listed leaves LiveApp as it was.
			switch(VersionNumber.AppSign) {
                case VersionNumber.AppSignType.Dev:
                case VersionNumber.AppSignType.Stable: LiveApp = false;
                    break;
                case VersionNumber.AppSignType.ProdLike:
                case VersionNumber.AppSignType.Prod: LiveApp = true;
                    break;	
			}
		}
		
		private static string appNamespace {
			get {
				return LiveApp ? NAMESPACE_LIVE : NAMESPACE_DEV;	
			}
		}
		
		private static FBOpenGraph _instance = null;
		
		/// <summary>
		/// The instance is created on first access and kept for the rest of the run, so the plugin
		/// and the LiveApp choice are fixed once.
		/// </summary>
		public static FBOpenGraph Instance {
			get {
				if(_instance == null) {
					_instance = new FBOpenGraph();
				}	
					
				return _instance;
			}
		}
		
		/// <summary>
		/// No handler here fires until this runs against an existing global event system.
		/// ShareCreature, UnlockAchievment and unlockNewCreature are not subscribed here and run
		/// only when invoked from elsewhere.
		/// </summary>
		public void InitEvents() {
			GameCore.Session.globalEventSystem.addListener<MissionCompliteEventData>(CompliteMission);
			GameCore.Session.globalEventSystem.addListener<EventCompliteEventData>(CompliteEvent);
			GameCore.Session.globalEventSystem.addListener<UnitDroppedEventData>(FindCreature);
			GameCore.Session.globalEventSystem.addListener<MissionUnlockedEventData>(UnlockMission);
			GameCore.Session.globalEventSystem.addListener<BattleResultEventData>(OnBattleEnd);
			GameCore.Session.globalEventSystem.addListener<EpisodeCompliteEventData>(CompleteEpisode);
			GameCore.Session.globalEventSystem.addListener<UnitDropFromBossEventData>(getCreatureFromBoss);
			GameCore.Session.globalEventSystem.addListener<DefeatBossEventData>(defeatBoss);
			GameCore.Session.globalEventSystem.addListener<UnitDropFromBoosterEventData>(getCreatureFromBooster);
			GameCore.Session.globalEventSystem.addListener<UnitFusedEventData>(fuseCreature);
			GameCore.Session.globalEventSystem.addListener<OpenChestEventData>(openChest);
			GameCore.Session.globalEventSystem.addListener<HonorPointsSent>(OnhonorPointsSent);
			GameCore.Session.globalEventSystem.addListener<PassiveAbilityRecieved>(OnPassiveAbilityRecieved);
			GameCore.Session.globalEventSystem.addListener<WinFBProfileEventData> (OnWinFBProfile);
		}

		/// <summary>
		/// Publishes a beat action against the enemy's profile, then posts a feed entry linking
		/// that profile. PublishAction adds og:locale to this same dictionary before returning, so
		/// the feed call receives the profile, the sharing flag and the locale. An empty or null
		/// profile skips both calls.
		/// </summary>
		public void OnWinFBProfile(WinFBProfileEventData evnt_data) {
			if (string.IsNullOrEmpty(evnt_data.FBProfile)) {
				Debug.Log("[OpenGraph] FB profile of evemy is empty");
				return;
			}
			Debug.Log("[OpenGraph] FB profile of evemy is " + evnt_data.FBProfile);
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add(ObjectType.profile.ToString(), evnt_data.FBProfile);
			parameters.Add(SHARING_FLAG, "true");
			PublishAction(ActionType.beat, parameters);
			
			FacebookSocialPlugin fb = fb_plugin;
			string link = evnt_data.FBProfile;
			// A feed error is logged and reported to ErrorLog with the current namespace, while a
			// null response is only logged.
			fb.PublishFeed(link, resp => {
				if (resp == null) {
					Debug.Log("[OpenGraph] PublishFeed null");
				} else {
					if (resp.Error == null) {
						Debug.Log("[OpenGraph] PublishFeed" + resp.Text);	
					} else {
						Debug.LogError("[OpenGraph]PublishFeed Failed");
						Debug.LogError("[OpenGraph]PublishFeed namespace " + appNamespace);
						Debug.LogError("[OpenGraph]PublishFeed error " + resp.Error);
						Debug.LogError("[OpenGraph]PublishFeed description " + resp.Text);
						ErrorLog.OnOpenGraphError(appNamespace, resp.Error, resp.Text);						
					}
				}
			}, parameters);			
		}

		/// <summary>
		/// The current mission is optional context; when there is none, the find action carries
		/// only the passive ability id.
		/// </summary>
		public void OnPassiveAbilityRecieved(PassiveAbilityRecieved evnt_data) {
			Debug.Log("[OpenGraph]Passive ability recieved");
			if (evnt_data.passiveAbility != null) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add(ObjectType.passive_ability.ToString(), evnt_data.passiveAbility.OGId);
				
				GameMission mission = UserData.CurrentMission;
				if (mission != null) {
					parameters.Add(ObjectType.mission.ToString(), mission.OGId);
				}
				PublishAction(ActionType.find, parameters);			
			} else {
				Debug.Log("[OpenGraph]passiveAbility is null");	
			}
		}
		
		/// <summary>
		/// The friend's name, not an id, goes under the player key.
		/// </summary>
		public void OnhonorPointsSent(HonorPointsSent evnt_data) {
			Debug.Log("[OpenGraph]Honor point sent");
			if (evnt_data.friendInfo != null) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add(ObjectType.player.ToString(), evnt_data.friendInfo.name);
				PublishAction(ActionType.shared_honor_points, parameters);	
			} else {
				Debug.Log("[OpenGraph]FriendInfo is null");	
			}
		}
		
		/// <summary>
		/// Sends an open action whose only parameter ends up being the locale that PublishAction
		/// adds; the chest is checked but none of its data is sent.
		/// </summary>
		public void openChest(OpenChestEventData evnt_data) {
			Debug.Log("[OpenGraph]Open chest!");
			if (evnt_data.chest != null) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				PublishAction(ActionType.open, parameters);
			} else {
				Debug.Log("[OpenGraph]Chest is null");
			}
		}
		
		/// <summary>
		/// The unlock action has no folder in PublishActionWithPicture, so no image parameter is
		/// added, yet publishing still waits for the picture lookup. An empty OGId logs warnings
		/// and publishes nothing.
		/// </summary>
		public void unlockNewCreature(NewUniqueUnitObtained evnt_data) {
			Debug.Log("[OpenGraph]Unlock new creature!");
			if (evnt_data.unitInstance != null) {
				if (!string.IsNullOrEmpty(evnt_data.unitInstance.UnitData.OGId)) {
					Dictionary<string, string> parameters = new Dictionary<string, string>();
					parameters.Add(ObjectType.creature.ToString(), evnt_data.unitInstance.UnitData.OGId);
					PublishActionWithPicture(ActionType.unlock, parameters, evnt_data.unitInstance.UnitData.OGId);	
				} else {
					Debug.LogWarning("[OpenGraph]Something is null or empty");
					Debug.LogWarning("[OpenGraph]Unit id: " + evnt_data.unitInstance.UnitData.OGId);
				}			
			} else {
				Debug.Log("[OpenGraph]UnitInstance is null");	
			}
		}
		
		/// <summary>
		/// isExcellent selects excellent_fuse instead of fuse. Only fuse has a picture folder, so
		/// only plain fuses carry an image parameter.
		/// </summary>
		public void fuseCreature(UnitFusedEventData evnt_data) {
			Debug.Log("[OpenGraph]Fuse creature!");
			if (evnt_data.unitInstance == null) {
				Debug.Log("[OpenGraph]UnitInstance is null");	
				return;
			}
			
			if (!string.IsNullOrEmpty(evnt_data.unitInstance.UnitData.OGId)) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add(ObjectType.creature.ToString(), evnt_data.unitInstance.UnitData.OGId);
				PublishActionWithPicture(evnt_data.isExcellent ? ActionType.excellent_fuse : ActionType.fuse, parameters, evnt_data.unitInstance.UnitData.OGId);	
			} else {
				Debug.LogWarning("[OpenGraph]Something is null or empty");
				Debug.LogWarning("[OpenGraph]Unit id: " + evnt_data.unitInstance.UnitData.OGId);
			}
		}
		
		/// <summary>
		/// Precondition: unitInstance and its UnitData are non-null, since no check is made here.
		/// The unwrap action has no picture folder, so the lookup adds no image.
		/// </summary>
		public void getCreatureFromBooster(UnitDropFromBoosterEventData evnt_data) {
			Debug.Log("[OpenGraph]Unit drop from booster!");
			if (!string.IsNullOrEmpty(evnt_data.unitInstance.UnitData.OGId)) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add(ObjectType.creature.ToString(), evnt_data.unitInstance.UnitData.OGId);
				PublishActionWithPicture(ActionType.unwrap, parameters, evnt_data.unitInstance.UnitData.OGId);	
			} else {
				Debug.LogWarning("[OpenGraph]Something is null or empty");
				Debug.LogWarning("[OpenGraph]Unit id: " + evnt_data.unitInstance.UnitData.OGId);
			}		
		}
		
		/// <summary>
		/// Publishes a defeat action for the boss itself; the picture is looked up by the boss OGId
		/// and placed in the boss folder.
		/// </summary>
		public void defeatBoss(DefeatBossEventData evnt_data) {
			Debug.Log("[OpenGraph] Defeat boss!");
			if (!string.IsNullOrEmpty(evnt_data.bossData.OGId))	{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add(ObjectType.boss.ToString(), evnt_data.bossData.OGId);
				PublishActionWithPicture(ActionType.defeat, parameters, evnt_data.bossData.OGId);	
			} else {
				Debug.LogWarning("[OpenGraph]Something is null or empty");
				Debug.LogWarning("[OpenGraph]Boss id: " + evnt_data.bossData.OGId);
			}
		}
		
        /// <summary>
        /// Also publishes defeat, carrying both the boss and the creature. Both ids must be
        /// non-empty, and the picture is looked up by the creature id rather than the boss id.
        /// </summary>
        public void getCreatureFromBoss(UnitDropFromBossEventData evnt_data) {
			Debug.Log("[OpenGraph]Unit drop from boss!");
			
            if (evnt_data.unitData == null) {
                Debug.LogWarning("[OpenGraph]unitData is null");
                return;
            }

			if (!string.IsNullOrEmpty(evnt_data.unitData.OGId) && !string.IsNullOrEmpty(evnt_data.bossData.OGId)) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add(ObjectType.boss.ToString(), evnt_data.bossData.OGId);
				parameters.Add(ObjectType.creature.ToString(), evnt_data.unitData.OGId);
				PublishActionWithPicture(ActionType.defeat, parameters, evnt_data.unitData.OGId);	
			} else {
				Debug.LogWarning("[OpenGraph]Something is null or empty");
                Debug.LogWarning("[OpenGraph]Unit id: " + evnt_data.unitData.OGId);
				Debug.LogWarning("[OpenGraph]Boss id: " + evnt_data.bossData.OGId);
			}
		}
		
		/// <summary>
		/// In the developer namespace the episode id goes under the literal key "mission", and in
		/// the live namespace under "episode". An empty id publishes and logs nothing.
		/// </summary>
		public void CompleteEpisode(EpisodeCompliteEventData evnt_data) {
			Debug.Log("[OpenGraph]Got EpisodeCompliteEvent!");
			if (!string.IsNullOrEmpty(evnt_data.gameEpisode.OGId)) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				if (appNamespace == NAMESPACE_DEV) {
					parameters.Add("mission", evnt_data.gameEpisode.OGId);	
				} else {
					parameters.Add(ObjectType.episode.ToString(), evnt_data.gameEpisode.OGId);	
				}
				PublishAction(ActionType.complete, parameters);
			}
		}
		
		/// <summary>
		/// The developer namespace sends the mission id under "act", the live namespace under
		/// "mission". For example, in live mode this posts to me/eoliveapp:complete with the
		/// mission id as the mission parameter.
		/// </summary>
		public void CompliteMission(MissionCompliteEventData evnt_data) {
			Debug.Log("[OpenGraph]Got MissionCompliteEvent!");
            if (!string.IsNullOrEmpty(evnt_data.gameMission.OGId))
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
				if (appNamespace == NAMESPACE_DEV) {
					parameters.Add(ACT_STR, evnt_data.gameMission.OGId);	
				} else {
					parameters.Add(ObjectType.mission.ToString(), evnt_data.gameMission.OGId);	
				}
                PublishAction(ActionType.complete, parameters);
            }
            else
            {
				Debug.LogWarning("[OpenGraph]Something is null or empty");
                Debug.LogWarning("[OpenGraph]Mission id: " + evnt_data.gameMission.OGId);
            }
		}
		
		/// <summary>
		/// Uses the same keys and action as CompliteMission, taken from the event's gameMission, so
		/// event completions and mission completions reach Facebook in the same form.
		/// </summary>
		public void CompliteEvent(EventCompliteEventData evnt_data) {
			Debug.Log("[OpenGraph]Got EventCompliteEvent!");
            if (!string.IsNullOrEmpty(evnt_data.gameMission.OGId))
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
				if (appNamespace == NAMESPACE_DEV) {
					parameters.Add(ACT_STR, evnt_data.gameMission.OGId);	
				} else {
					parameters.Add(ObjectType.mission.ToString(), evnt_data.gameMission.OGId);	
				}
                PublishAction(ActionType.complete, parameters);
            }
            else
            {
				Debug.LogWarning("[OpenGraph]Something is null or empty");
                Debug.LogWarning("[OpenGraph]Mission id: " + evnt_data.gameMission.OGId);
            }			
		}
		
		/// <summary>
		/// Only victories publish: PvP as win and PortalPvP as invade, both with the configured
		/// battle object id and the enemy's name as player. Other battle types log a warning, and
		/// non-victories return without publishing. The enemy name is read before the victory
		/// check.
		/// </summary>
		public void OnBattleEnd(BattleResultEventData evnt_data) {
			Debug.LogWarning("[OpenGraph]OnBattleEnd. BType: " + evnt_data.battleType + " BEnd: " + evnt_data.battleEndType);
			string enemy = evnt_data.enemy.Name;
			
			if (evnt_data.battleEndType == BattleEndType.Victory) {
				Debug.Log("OnBattleEnd evnt_data.battleEndType == Eo.Battle.BattleEndType.Victory");
				switch (evnt_data.battleType) {
                    case BattleType.PvP:
					{
                        Debug.Log("OnBattleEnd PvP");
                        Dictionary<string, string> parameters = new Dictionary<string, string>();
						parameters.Add(ObjectType.battle.ToString(), GameParamStorage.openGraphCustomIds.battle);
						parameters.Add(ObjectType.player.ToString(), enemy);
						PublishAction(ActionType.win, parameters);
						break;
					}
                    case BattleType.PortalPvP:
					{
                        Debug.Log("OnBattleEnd Invade");
						Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add(ObjectType.battle.ToString(), GameParamStorage.openGraphCustomIds.battle);
						parameters.Add(ObjectType.player.ToString(), enemy);
                        PublishAction(ActionType.invade, parameters);
						break;
						
					}
                    default:
                        Debug.LogWarning("[OpenGraph]Not sending event on battle end. BType: " + evnt_data.battleType + " BEnd: " + evnt_data.battleEndType);
                    break;
				}
			}			
		}
		
		/// <summary>
		/// Uses the same dev/live key choice as mission completion, but with the unlock action.
		/// </summary>
		public void UnlockMission(MissionUnlockedEventData evnt_data) {
			Debug.Log("UnlockMission");
			if (!string.IsNullOrEmpty(evnt_data.gameMission.OGId)) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				if (appNamespace == NAMESPACE_DEV) {
					parameters.Add(ACT_STR, evnt_data.gameMission.OGId);	
				} else {
					parameters.Add(ObjectType.mission.ToString(), evnt_data.gameMission.OGId);	
				}
				PublishAction(ActionType.unlock, parameters);
			} else {
				Debug.LogWarning("[OpenGraph]Something is null or empty");
				Debug.LogWarning("[OpenGraph]Mission id: " + evnt_data.gameMission.OGId);			
			}
		}
		
		/// <summary>
		/// Publishes an explicitly shared have action and passes the outcome to shareResult: true
		/// on success or a null response, false on an error.
		/// </summary>
		public void ShareCreature(UnitInstance ui, Action<bool> shareResult) {
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add(ObjectType.creature.ToString(), ui.UnitData.OGId);
			parameters.Add(SHARING_FLAG, "true");
			PublishAction(ActionType.have, parameters, shareResult);			
		}
		
		/// <summary>
		/// Both the creature id and the mission id must be set. The lowercased name of the terrain
		/// type becomes the zone value, and find maps to the new-creature picture folder.
		/// </summary>
		public void FindCreature(UnitDroppedEventData evnt_data) {
			Debug.Log("[OpenGraph]Find creature");
			if (!string.IsNullOrEmpty(evnt_data.unitInstance.UnitData.OGId) && !string.IsNullOrEmpty(evnt_data.gameMission.OGId)) {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add(ObjectType.mission.ToString(), evnt_data.gameMission.OGId);
				parameters.Add(ObjectType.creature.ToString(), evnt_data.unitInstance.UnitData.OGId);

				string zone = evnt_data.terrainType.ToString().ToLower();

				if (!string.IsNullOrEmpty(zone)) {
					parameters.Add(ObjectType.zone.ToString(), zone);
					PublishActionWithPicture(ActionType.find, parameters, evnt_data.unitInstance.UnitData.OGId);	
				} else {
					Debug.LogError("[OpenGraph]Zone is null or empty: " + zone);	
				}
			} else {
				Debug.LogWarning("[OpenGraph]Something is null or empty");
				Debug.LogWarning("[OpenGraph]Unit id: " + evnt_data.unitInstance.UnitData.OGId);
				Debug.LogWarning("[OpenGraph]Mission id: " + evnt_data.gameMission.OGId);
			}			
		}
		
		/// <summary>
		/// Publishes an earn action for the given achievement id, passing the id on without checks.
		/// </summary>
		public void UnlockAchievment(string id) {
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add(ObjectType.achievment.ToString(), id);
			PublishAction(ActionType.earn, parameters);		
		}
		
		/// <summary>
		/// Logs the action, asks the plugin for the object's picture URL, and publishes only inside
		/// that callback, so the action is sent once the lookup answers, with or without an image.
		/// </summary>
		private void PublishActionWithPicture(ActionType at, Dictionary<string, string> parameters, string objectID) {
			Debug.Log("[OpenGraph]action " + at.ToString());
			foreach (KeyValuePair<string, string> par in parameters) {
				Debug.Log("[OpenGraph]par " + par.Key + ": " + par.Value);
			}

			fb_plugin.GetObjectPicture(objectID, (url) => {
				if (!string.IsNullOrEmpty(url)) {
					try {
						Debug.Log("GotImage url! " + url);
						// Replaces the last folder of the URL and blanks the one before it. For
						// a/b/c/d.png with find, the segments [a,b,c,d.png] become
						// [a,"",creature_new,d.png], which join as a//creature_new/d.png. A URL
						// with fewer than three segments hits a negative index, and the catch logs
						// it.
						string[] modUrl = url.Split(new char[] {'/'});
						string folder = string.Empty;

						// Only find, fuse and defeat get a folder; any other action leaves folder
						// empty and adds no image.
						switch (at) {
						case ActionType.find:
							folder = FOLER_FIND;
							break;
						
						case ActionType.fuse:
							folder = FOLDER_CREATURE_ENHANCE;
							break;
						
						case ActionType.defeat:
							folder = FOLDER_CREATURE_BOSS;
							break;
						}

						if (!string.IsNullOrEmpty(folder)) {
							modUrl[modUrl.Length - 2] = folder;
							modUrl[modUrl.Length - 3] = string.Empty;

							string newUrl = string.Join("/", modUrl);
							parameters.Add("image", newUrl);	
						}
						
					} catch(Exception e) {
						Debug.LogError("[OpenGraph]failed to parse image " + e.Message);
					}
				} else {
					Debug.LogError("[OpenGraph]No img url");	
				}
				// Runs whether the rewrite succeeded or not, so a missing or malformed URL still
				// publishes the action, just without an image.
				PublishAction(at, parameters);				
			});			
		}
		
		/// <summary>
		/// Builds the graph path from the namespace and the action name; for example, win in live
		/// mode gives me/eoliveapp:win. Adds og:locale to the caller's dictionary, so a dictionary
		/// already holding that key would throw from Add; every caller here passes a fresh one.
		/// </summary>
		private void PublishAction(ActionType at, Dictionary<string, string> parameters, Action<bool> resultCallback = null) {
			string graphPath = string.Format("me/{0}:{1}", appNamespace, at);
			Debug.Log("[OpenGraph]query: " + graphPath);
			Debug.Log("[OpenGraph]parameters:");
			// Plain-text copy of the request, attached to the error report if publishing fails.
			string requestDescription = graphPath + " [ ";
			parameters.Add("og:locale", TextStorage.GetLocaleKey(TextStorage.Language));
			foreach (KeyValuePair<string, string> par in parameters) {
				Debug.Log("[OpenGraph]" + par.Key + ":" + par.Value);
				requestDescription += par.Key + "=" + par.Value + ";\n";
			} 
			fb_plugin.PublishAction(graphPath, resp => {
				// The callback treats a null response as success.
				if (resp == null) {
					Debug.Log("[OpenGraph] PublishResult null");
					if (resultCallback != null) {
						resultCallback(true);						
					}
				} else {
					if (resp.Error == null) {
						Debug.Log("[OpenGraph] PublishResult" + resp.Text);
						if (resultCallback != null) {
							resultCallback(true);						
						}
					} else {
						// The player's Facebook id goes into the log only when the whole session
						// chain to it exists.
						if (GameCore.Session == null || 
							GameCore.Session.SocialManager == null ||
							GameCore.Session.SocialManager.socialNetworks == null ||
							GameCore.Session.SocialManager.socialNetworks.fb == null) {
							
							Debug.LogError("[OpenGraph]FBActionPublishFailed Failed");
						} else {
							Debug.LogError("[OpenGraph]FBActionPublishFailed Failed " + GameCore.Session.SocialManager.socialNetworks.fb.id);
						}
						Debug.LogError("[OpenGraph]FBActionPublishFailed namespace " + appNamespace);
						Debug.LogError("[OpenGraph]FBActionPublishFailed error " + resp.Error);
						Debug.LogError("[OpenGraph]FBActionPublishFailed description " + resp.Text);
						if (resultCallback != null) {
							resultCallback(false);
						}
						// Reports the namespace, the error, and the request description together
						// with the response text.
						ErrorLog.OnOpenGraphError(appNamespace, resp.Error, requestDescription + "]\n " + resp.Text);
					}
				}
			}, parameters);			
		}
		
		/// <summary>
		/// Shows a localized failure message and pushes logs to the remote server, then throws
		/// OpenGraphException. The caller's flow stops here and the exception propagates.
		/// </summary>
		private void onWorldSharingFailed() {
			LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("fb_share_world_failture"),
												TextStorage.GetText("LOC_OK"),
												string.Empty,
												null);
			ErrorReporter.PushLogToRemoteServer();
			throw new OpenGraphException("[OpenGraph]World sharing error");
		}
		
		/// <summary>
		/// Callback of the upload task. Before posting a feed it needs a non-empty URI, an OK
		/// Facebook network status, a Facebook plugin and the player's fb entry. A missing plugin
		/// only logs; every other failed check goes through onWorldSharingFailed.
		/// </summary>
		private void onWorldImageUploaded(string uri) {
			if(!string.IsNullOrEmpty(uri)) {
				Debug.Log("[WorldSharing] UploadImageToFacebookStagingService");
				if (GameCore.Session.SocialManager.GetNetworkStatus("fb") == NetworkStatus.OK) {
					Debug.Log("[WorldSharing] Social Manager network status OK");
					FacebookSocialPlugin fb = GameCore.Session.SocialManager.GetSocilaPluginByPrefix("fb") as FacebookSocialPlugin;
					if(fb != null ) {
						string appLink = @"https://www.facebook.com/ExampleGamePage?_rdr#!/appcenter/FACEBOOK_APP_ID";
						if (GameCore.Session == null || 
							GameCore.Session.SocialManager == null ||
							GameCore.Session.SocialManager.socialNetworks == null ||
							GameCore.Session.SocialManager.socialNetworks.fb == null) {
							
							Debug.LogError("[WorldsSharing] Something is null");
							onWorldSharingFailed();
							return;
						}

						// Any currentEventId other than -1 takes the event texts, which are
						// formatted with the current mission's name; both branches look the
						// mission up by CurrentMissionId.
						if(UserData.Stats.currentEventId != -1) {
	                        var eventMission = StorageBase<GameMission>.Instance.Get(UserData.Stats.CurrentMissionId);
		                    FB.Feed (	GameCore.Session.SocialManager.socialNetworks.fb.id, 
		                            	appLink,
		              					TextStorage.ParseAndFormat ("Social_FacebookFeedTitle_Event", new object[]{eventMission.Name}),
		              					string.Empty, 
		              					TextStorage.ParseAndFormat ("Social_FacebookFeedDescription_Event", new object[]{eventMission.Name}),
		              					uri, string.Empty, string.Empty, string.Empty, string.Empty, null, null
		              				);
                    	} else {
	                        var mission = StorageBase<GameMission>.Instance.Get(UserData.Stats.CurrentMissionId);
	                        // Indices are shown 1-based, so episodeIndex 0 and mainMissionIndex 2
	                        // are formatted as 1 and 3. The uploaded URI is passed as the feed
	                        // picture.
	                        FB.Feed (	GameCore.Session.SocialManager.socialNetworks.fb.id, 
	                            		appLink,
	              						TextStorage.ParseAndFormat("Social_FacebookFeedTitle", new object[]{mission.episodeIndex+1, mission.mainMissionIndex+1}), 
	              						string.Empty, 
	              						TextStorage.ParseAndFormat("Social_FacebookFeedDescription", new object[]{mission.episodeIndex+1, mission.mainMissionIndex+1}),
	              						uri, string.Empty, string.Empty, string.Empty, string.Empty, null, null
	              					);
						}				
					} else {
						Debug.Log("[WorldsSharing]fb is null");	
					}
				} else {
					Debug.LogError("[WorldsSharing]Facebook Network status is not OK");
					onWorldSharingFailed();		
				}
			} else {
				Debug.LogError("[WorldSharing] image uri is null or empty");	
				onWorldSharingFailed();
			}			
		}
		
		/// <summary>
		/// Encodes the snapshot to PNG before checking connectivity, then queues an upload task
		/// whose callback is onWorldImageUploaded. When offline it fails at once through
		/// onWorldSharingFailed, which throws to this method's caller.
		/// </summary>
		public void ShareWorldImage(Texture2D snap) {
			byte[] compressedImage = snap.EncodeToPNG();		
			Debug.Log("[WorldSharing] ShareWorldImage");
			if(RemoteWebService.IsOnline) {
				GameCore.Session.TaskManager.addTask(new WorldImageUploadTask(compressedImage, onWorldImageUploaded));
			} else {
				Debug.LogError("[WorldSharing] not online");
				onWorldSharingFailed();
			}
		}
	}		
}
