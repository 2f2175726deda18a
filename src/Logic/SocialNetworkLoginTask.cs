/*
 * Logs a player into one social network, or registers or checks that login, as a task run by the
 * task manager. handleTask asks the plugin to authorize when its session is not valid and starts
 * waitAndExecute, which waits for the session (or builds guest data) and passes the user data to
 * OnGetUserData. That method branches on the task type: Add links the network on the server, Reg
 * and ForceReg register and save the returned auth key, and Check only applies the avatar.
 * Outcomes end in onSuccess or onError from the base class, which mark the task finished;
 * onSuccess here also sets the player name, dispatches a connected event and runs the optional
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EtherGUI;
using UnityEngine;
using System.Collections.Generic;
using EVDEFEN.Kontagent;
using Veltelix.Common;
using Testing;
using Social;
using Ether.Events;
namespace Logic
{
	public class SocialNetworkLoginTask : SocialNetworkTask
	{
		public enum TaskType
		{
			Add,
			Reg,
			ForceReg,
			NewGame,
			Check
		}

		private const int AUTH_CD = 30; //30 seconds cd on re-authorization
		private TaskType _type;
		private bool _restart;
		
		SocialNetworkUserData _snud = null;
		Action onSuccessCallback;

		public SocialNetworkLoginTask(string SocialNetworkPrefix, TaskType type, Action onSuccessCallback = null)
			:base(SocialNetworkPrefix)
		{
			// NewGame is never stored: it becomes ForceReg with _restart set, and _restart is the
			// flag sent with the Reg server call, so a NewGame task registers like ForceReg but
			// with that flag true.
			if (type == TaskType.NewGame)
			{
				_type = TaskType.ForceReg;
				_restart = true;
			}
			else
			{
				_type = type;
				_restart = false;
			}

			this.onSuccessCallback = onSuccessCallback;
		}

		public SocialNetworkUserData SocUserData
		{
			get { return _snud;}
		}

		public override bool canHandle()
		{
			if (!base.canHandle ())
			{
				return false;
			}

			// A guest login has no network account to add or check, so only the registration types
			// pass; for example a guest Check task fails here with "bad_social_network_key" and is
			// finished through onError.
			if(sn_prefix == "guest" && _type != TaskType.Reg && _type != TaskType.ForceReg)
			{
				onError("bad_social_network_key"); 
				return false;
			}

			return true;
		}
		
		override public bool handleTask()
		{
			Debug.LogWarning("HandleTask aquired and started:" + Time.realtimeSinceStartup);
			
			if( base.handleTask() )
			{
				return true;
			}
			
			// Guests need no session; for other networks an invalid session triggers Auth here,
			// and waitAndExecute then polls for its result.
			if ( sn_prefix != "guest" && (!socialPlugin.IsSessionValid()) )
			{
				//reauthorize
				socialPlugin.Auth();
			}
			
			// The task waits for its coroutine now: the manager doesn't handle it again.
			isExecuting = true;
			GameCore.Instance.StartCoroutine( waitAndExecute() );
			return false;
		}
		
		protected IEnumerator waitAndExecute()
		{
			//wait for sn auth
			switch (_sn_prefix)
			{
			case "gc":
			case "gpgs":
			case "fb":
			{

				DateTime startTime = DateTime.Now;
				
				// Polls once per frame until the session becomes valid, the task is cancelled or
				// authorization has failed; the loop itself has no timeout, and Cancel is what
				// ends it early.
				while ( !socialPlugin.IsSessionValid() && !_cancelled && !socialPlugin.AuthFailed()) 
					yield return null;
				
				// The error key is built from the prefix, so "fb" yields "fb_auth_error_key".
				if ( socialPlugin.AuthFailed() )
					onError(sn_prefix + "_auth_error_key");
				else if(!_cancelled)
					socialPlugin.GetPlayerData(OnGetUserData,OnGetUserDataError);
				break;
			}
			case "guest":
			{
				// Guest data is built locally: a bot uses its configured name and display name,
				// anyone else the device's unique identifier and a generated name; this local is
				// handed to OnGetUserData, which stores it in the _snud field.
				SocialNetworkUserData _snud = new SocialNetworkUserData();
				if(Testing.BotControl.BotEnabled)
				{
					_snud.sn_uid = Testing.BotControl.BotName;
					_snud.name = Testing.BotControl.BotDisplayName;
				}
				else
				{
					_snud.sn_uid = SystemInfo.deviceUniqueIdentifier;
					_snud.name = SocialNetworkUserData.GenerateName();
				}
				
				_snud.photo = String.Empty;
				OnGetUserData(_snud);
				break;
			}
			}
			yield break;
		}

		void OnGetUserData(SocialNetworkUserData userData)
		{
			// Stored before the checks so SocUserData exposes the data even when the task then
			// fails; SocialValidationTask reads it after a successful Check to compare ids.
			_snud = userData;

			// An empty uid means the network gave no usable identity, so the task fails with
			// "no_gc_used" and no server call is made.
			if (string.IsNullOrEmpty (userData.sn_uid) ) 
			{
				onError("no_gc_used");
				return;
			}

			User = userData;

			// A task cancelled while waiting for user data stops here; Cancel has already finished
			// it.
			if( _cancelled ) return;
			switch (_type)
			{
			case TaskType.Add:
			{
				// The server status is copied to Response before branching, so callers can inspect
				// the raw code after the task finishes.
				SocialServiceProxy.remoteInstance.AddSocialNetwork(_sn_prefix, userData.sn_uid, userData.name, delegate(SharedConsts.ServerResponseCodes status) 
				                                                   {
					Response = status;
					switch (status)
					{
					case SharedConsts.ServerResponseCodes.OK:
					{
						if (!String.IsNullOrEmpty(userData.photo))
						{
							UserData.Stats.SetPlayerAvatar(userData.photo);
						}

						// Only the record for the network matching the prefix is updated; fb also
						// stores gender and locale, gc and gpgs just name and id.
						if (GameCore.Session.SocialManager != null)
						{
							switch (_sn_prefix)
							{
							case "fb":
							{
								GameCore.Session.SocialManager.socialNetworks.fb.name = userData.name;
								GameCore.Session.SocialManager.socialNetworks.fb.id = userData.sn_uid;
								GameCore.Session.SocialManager.socialNetworks.fb.gender = userData.gender;
								GameCore.Session.SocialManager.socialNetworks.fb.locale = userData.locale;
								break;
							}
							case "gc":
							{
								GameCore.Session.SocialManager.socialNetworks.gc.name = userData.name;
								GameCore.Session.SocialManager.socialNetworks.gc.id = userData.sn_uid;
								break;
							}
							case "gpgs":
							{
								GameCore.Session.SocialManager.socialNetworks.gpgs.name = userData.name;
								GameCore.Session.SocialManager.socialNetworks.gpgs.id = userData.sn_uid;
								break;
							}
							}

							socialPlugin.Update();
							GameCore.Session.SocialManager.SetNetworkStatus(_sn_prefix, NetworkStatus.OK);
						}

						onSuccess();
						break;
					}
					case SharedConsts.ServerResponseCodes.UsedSocial:
					{
						onError("used_social_network_key");
						break;
					}
					case SharedConsts.ServerResponseCodes.LogicError:
					{
						onError("other_id_attached_key");
						break;
					}
					case SharedConsts.ServerResponseCodes.InternalError:
					{
						onError("internal_server_error_key");
						break;
					}
					case SharedConsts.ServerResponseCodes.HostUnreachable:
					{
						onError("host_unreachable_error_key");
						break;
					}	
					case SharedConsts.ServerResponseCodes.VersionMismatch:
					{
						onError("version_mismatch_key");
						break;
					}
					default:
					{
						// Unlisted statuses fall back to _error, which still holds the
						// "<prefix>_default_error_key" set by the base constructor unless an
						// earlier onError replaced it.
						onError(_error);
						break;
					}
					}
				});
				break;
			}
			case TaskType.ForceReg:
			case TaskType.Reg:
			{
				GameCore.Session.SocialManager.RegisteredName = userData.name;
				Debug.Log("reg:start");
				AuthServiceProxy.remoteInstance.Reg(_sn_prefix, userData.sn_uid, userData.name, userData.photo, _restart, delegate (SharedTypes.PlayerKey res, SharedConsts.ServerResponseCodes status)
				{
					Response = status;
					Debug.Log("reg:status:"+status);
					switch(status)
					{
					case SharedConsts.ServerResponseCodes.OK:
					{
						if( Testing.BotControl.BotEnabled) { Testing.BotControl.OnRegistration(); }
						// The returned key is put into the auth manager and written to the auth
						// data file before onSuccess runs, so listeners of the success already see
						// it stored.
						UserAuthData oAuth = new UserAuthData();
						oAuth.client_id = res.clientId;
						oAuth.key = res.key;
						GameCore.Session.AuthManager.UserAuthData = oAuth;
						GameData.SerializeAndSave<UserAuthData>(oAuth, GameData.AUTH_DATA_FILE);
						onSuccess();
						break;
					}
					case SharedConsts.ServerResponseCodes.BadPrefix:
					{
						onError("unknown_social_network_key");
						break;
					}
					case SharedConsts.ServerResponseCodes.InternalError:
					{
						onError("internal_server_error_key");
						break;
					}
				
					case SharedConsts.ServerResponseCodes.HostUnreachable:
					case SharedConsts.ServerResponseCodes.Maintenance:
					{
						// Bots and ForceReg tasks treat an unreachable host or maintenance as a
						// failure; a plain Reg continues through the else branch instead.
						if ( Testing.BotControl.BotEnabled || _type == TaskType.ForceReg )
						{
							if(status == SharedConsts.ServerResponseCodes.HostUnreachable)
							{
								onError("host_unreachable_error_key");
							}
							else if(status == SharedConsts.ServerResponseCodes.Maintenance)
							{
								onError("maintenance_key");
							}
							break;
						}
						else
						{
							// A plain Reg stores an auth record whose client_id is uint.MaxValue
							// with a one-byte key, saves it to the same file and reports success.
							UserAuthData oAuth = new UserAuthData();
							oAuth.client_id = uint.MaxValue;
							oAuth.key = new byte[1] ;
							GameCore.Session.AuthManager.UserAuthData = oAuth;
							GameData.SerializeAndSave<UserAuthData>(oAuth, GameData.AUTH_DATA_FILE);
							onSuccess();
							break;
						}
					}
					case SharedConsts.ServerResponseCodes.VersionMismatch:
					{
						onError("version_mismatch_key");
						break;
					}
					
					case SharedConsts.ServerResponseCodes.LowerVersion:
					{
						// A LowerVersion reply repeats the whole step with the same user data, so
						// the Reg request is sent again.
						OnGetUserData(userData);
						break;
					}
					}
				});
				break;
			}
			case TaskType.Check:
			{
				// Check makes no server call: it applies the avatar and succeeds, leaving any
				// comparison of ids to the caller.
				if (!String.IsNullOrEmpty(userData.photo))
				{
					UserData.Stats.SetPlayerAvatar(userData.photo);
				}
				
				onSuccess();
				break;
			}
			}
		}

	
		protected override void onSuccess ()
		{	
			// Kontagent.SendCPU is called only for Facebook logins that are not registrations,
			// that is Add and Check.
			if (sn_prefix == "fb" && _type != TaskType.Reg && _type != TaskType.ForceReg)
			{
				Kontagent.SendCPU(new UserInfo(User));
			}

			// The network name becomes the player name only when stats exist, the login is not a
			// guest, the name is non-empty and the player has not set a name of their own.
			if (UserData.Stats != null && sn_prefix != "guest" && User != null && !String.IsNullOrEmpty(User.name) && String.IsNullOrEmpty(UserData.Stats.UserDefinedName))
			{
				if (sn_prefix == "gc" || sn_prefix == "gpgs")
				{
					// Facebook takes precedence: a gc or gpgs name is applied only while the fb
					// status is not OK.
					if (GameCore.Session.SocialManager.GetNetworkStatus("fb") != NetworkStatus.OK)
					{
						UserData.Stats.SetPlayerName(User.name);
					}
				}
				else if (sn_prefix == "fb")
				{
					UserData.Stats.SetPlayerName(User.name);
				}
	
			}
			else
			{
				UnityEngine.Debug.Log("[Login] won`t set name");
			}
	
			// Guest logins dispatch no event.
			switch (sn_prefix)
			{
			case "fb": 
			{
				GameCore.Session.globalEventSystem.dispatch(new FacebookConneted(), false);
				break;
			}
			case "gc":
			{
				GameCore.Session.globalEventSystem.dispatch(new GameCenterConneted(), false);
				break;
			}
			case "gpgs":
			{
				GameCore.Session.globalEventSystem.dispatch(new GooglePlayConneted(), false);
				break;
			}
			}

			// The base call marks the task finished before the callback runs, so the callback
			// already sees finished and succeeded as true.
			base.onSuccess();

			if(onSuccessCallback != null)
			{
				onSuccessCallback();
			}
		}

		void OnGetUserDataError(string message, string type, int code)
		{
			// Logs the plugin out, logs the message and fails with whatever _error currently
			// holds, normally the default key.
			socialPlugin.Logout();
			Debug.LogError(message);
			onError(_error);
		}
	}
}
