/*
 * Runs the client's login handshake with the auth service: a request with the stored client id,
 * then a hashed answer to the server's challenge, ending in session data and a session hash key
 * stored on the game session. StartAuth is the entry point. Each server reply arrives in a
 * callback that moves to the next step, reruns Auth with new or unchanged credentials, or hands
 * the status to HandleResponse. HandleResponse either shows a retry or maintenance window or
 * finishes through OnAuth, which clears the in-progress flag and notifies the game core according
 * to the purpose given to StartAuth.
 */
using Veltelix.Common;
using static Kontagent;
using UnityEngine;

namespace Logic
{
    public class AuthManager
    {
        public enum Type
        {
            AUTH_ONLY,
            AUTH_WITH_INIT,
            AUTH_RESTORE
        };

        public UserAuthData UserAuthData { get; set; }

        /// <summary>
        /// Purpose of the run in flight, read by HandleResponse and OnAuth when replies arrive; the
        /// _inProgress check in StartAuth keeps it unchanged until OnAuth.
        /// </summary>
        Type _purpose;
        bool _inProgress;
		/// <summary>
		/// Status of the previous challenge reply, kept across runs so that a later success can
		/// tell it followed a rejected challenge.
		/// </summary>
		SharedConsts.ServerResponseCodes _lastChallangeStatus = SharedConsts.ServerResponseCodes.OK;

		/// <summary>
		/// Set by the first accepted StartAuth; until then restore requests are refused.
		/// </summary>
		bool inited = false;

        public bool InProgress
        { 
            get { return _inProgress; }
        }
        
        public void StartAuth(Type purpose)
        {
            Debug.Log("[AuthManger] Auth called, type: " + purpose);
            // && binds tighter than ||, so the call is dropped when a run is already in flight, or
            // when a restore is asked for before any auth has started; a dropped restore still
            // reports completion.
            if(_inProgress || purpose == Type.AUTH_RESTORE && !inited)
            {
                if(purpose == Type.AUTH_RESTORE)
                    SessionSilentRestore.OnComplete();
                return;
            }

            Debug.Log("[AuthManger] Auth started, type: " + purpose);
            _purpose = purpose;
            _inProgress = true;
            if(!inited )
                inited = true;
            Auth();
        }
        
		void Auth()
		{
			// uint.MaxValue marks an unusable id, so the run ends through OnAuth with
			// InvalidClientId and the server is never contacted.
			if(UserAuthData.client_id == uint.MaxValue)
			{
				OnAuth(SharedConsts.ServerResponseCodes.InvalidClientId);
				return;
			}

			AuthRequest();
		}
		
        void AuthRequest(){
            
            // The stored key has to be installed before the request, because AuthChallangeResponse
            // hashes the server's challenge with it.
            Integrity.LocalHash.Key = UserAuthData.key;
            AuthServiceProxy.remoteInstance
				.AuthRequest(UserAuthData.client_id, (authResp, requestStatus) => {
                Debug.Log("auth:requestStatus:" + requestStatus);
				switch (requestStatus)
				{
				// The account was merged on the server: fetch the replacement id and key, persist
				// them and restart Auth with them; NoData restarts with the current credentials.
				case SharedConsts.ServerResponseCodes.Merged:
                    AuthServiceProxy.remoteInstance
					.GetMergedKeys(this.UserAuthData.client_id, (key, resp) => {
						switch (resp)
						{
						case SharedConsts.ServerResponseCodes.OK:
                            DataSyncLog.OnAccountMerge(UserAuthData.client_id, key.clientId);
						    var ud = new UserAuthData() {
						        client_id = key.clientId,
						        key = key.key
						    };
						    UserAuthData = ud;
                            GameData.SerializeAndSave(ud, GameData.AUTH_DATA_FILE);
						    Auth();
						    break;
						case SharedConsts.ServerResponseCodes.NoData:
						    Auth();
						    break;
						default:
						    HandleResponse(resp);
						    break;
						}
					});
				break;

				case SharedConsts.ServerResponseCodes.Banned:
				    HandleBannedUser(authResp.banReason);
				break;

				case SharedConsts.ServerResponseCodes.OK:
                {
                    var challenge = authResp.Challange;
				    GameCore.Session.ApplyConfig(authResp);
                    AuthChallangeResponse(challenge);
                    break;
                }

				default:
				    HandleResponse(requestStatus);
				break;
				}
			});
        }

		void AuthChallangeResponse(byte[] challange)
		{
			// Only the digest of the challenge, hashed with the local key from AuthRequest, is
			// sent back.
			AuthServiceProxy.remoteInstance
					.AuthChallangeResponse(UserAuthData.client_id, Integrity.LocalHash.calculateHash(challange), (_sessionData, challangeStatus) => {
                Debug.Log("auth:challangeStatus:" + challangeStatus);
				switch(challangeStatus)
				{
				case SharedConsts.ServerResponseCodes.OK:
                    GameCore.Session.sessionData = _sessionData;
                    Debug.Log("got session id: " + GameCore.Session.sessionData.IdString);

                    // From here on, session traffic is hashed with the session key from the server
                    // rather than the user key.
                    Integrity.SessionHash.Key = GameCore.Session.sessionData.Key;

					if(GameCore.Session.SocialManager != null)
						GameCore.Session.SocialManager.resetSyncTimer();

                    if(Testing.BotControl.BotEnabled)
                        Testing.BotControl.OnAuth();

						// A success that follows a WrongChallangeResponse or UnknownClientId
						// challenge reply is logged as a relogin from the error window.
						if(_lastChallangeStatus == SharedConsts.ServerResponseCodes.WrongChallangeResponse ||
							_lastChallangeStatus == SharedConsts.ServerResponseCodes.UnknownClientId)
						{
							InterfaceLog.OnAuthWindowRelogin();
						}


						OnAuth(challangeStatus);
						break;
				default:
				    HandleResponse(challangeStatus);
				break;
				}		

				// Recorded after every challenge reply, success or failure; statuses from the
				// first request step never reach this field.
				_lastChallangeStatus = challangeStatus;
			});
		}

		void HandleBannedUser(SharedConsts.EffectReason reason)
        {
        }

		void HandleResponse(SharedConsts.ServerResponseCodes response)
		{
			// Restore runs end quietly, with no window and no OnAuth, just the restore completion
			// and a cleared flag.
			if (_purpose == AuthManager.Type.AUTH_RESTORE)
			{
				SessionSilentRestore.OnComplete();
				_inProgress = false;
				return;
			}

			switch(response)
			{
			case SharedConsts.ServerResponseCodes.HostUnreachable:
				OnAuth(response);
			break;

			case SharedConsts.ServerResponseCodes.InternalError:
				OnAuth(response);
			break;

			// Reissues the request directly, which skips the client id check in Auth.
			case SharedConsts.ServerResponseCodes.LowerVersion:
                AuthRequest();
			break;

			// Both statuses show a blocking message whose button reruns Auth; the window is queued
			// as a task and _inProgress stays set until a later OnAuth.
			case SharedConsts.ServerResponseCodes.UnknownClientId:
			case SharedConsts.ServerResponseCodes.WrongChallangeResponse:
			UIImportantMessageBox serverError = EoUIRoot.@get<UIImportantMessageBox>();
			serverError.setContent(TextStorage.GetText("auth_error_bad_challange_key"), TextStorage.GetText("try_again_button_key"), 
				() => {
				Kontagent.InterfaceLog.OnAuthWindowTryAgain();
				serverError.hide(UIWindow.WindowMode.Animated);
				this.Auth();
			});
				GameCore.Session.TaskManager.addTask(new ShowAuthErrorWindowTask(serverError,_purpose));
			break;

            // The run ends through OnAuth, with the Maintenance code, only when the window's
            // button is pressed.
            case SharedConsts.ServerResponseCodes.Maintenance:
                UIImportantMessageBox maintenanceInfo = EoUIRoot.@get<UIImportantMessageBox>();
                maintenanceInfo.setContent(TextStorage.GetText("maintenance_key"),
                                          string.Empty, () => {
                        OnAuth(response);
                        maintenanceInfo.hide(UIWindow.WindowMode.Animated);
                        
                    });
                
                GameCore.Session.TaskManager.addTask(new ShowAuthErrorWindowTask(maintenanceInfo,_purpose));
            break;

			default:
				OnAuth(response);
			break;
			}
		}

		static void serverError_OnPriHandler ()
		{
			Application.OpenURL("http://support.example");     
		}

		/// <summary>
		/// Ends a run for every outcome. The code is only logged, so success and failure notify the
		/// game core in the same way; restore runs return before the client id is published.
		/// </summary>
		void OnAuth(SharedConsts.ServerResponseCodes code)
        {
            Debug.Log("[AuthManger] Auth comlete. Code: " + code);
            _inProgress = false;
            switch (_purpose)
            {
                case Type.AUTH_ONLY:
                    GameCore.Instance.OnAuth();
                    break;
				case Type.AUTH_RESTORE:
					SessionSilentRestore.OnComplete();
					return;
                case Type.AUTH_WITH_INIT:
                    GameCore.Instance.OnRegistration();
                    break;
            }

			GameCore.Session.PublishCleintId();
        }
    }
}
