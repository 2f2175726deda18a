/*
 * Wraps the Facebook SDK behind IBasicSocialPlugin, and nearly every operation goes through
 * InitAndDoIt. InitAndDoIt runs FB.Init once per process, using a static flag, and then runs the
 * requested action. Results arrive asynchronously in SDK callbacks. Player data takes two chained
 * Graph requests, profile then picture, and is delivered through callbacks held in instance
 * fields, so a later GetPlayerData call replaces the callbacks a pending one would use. Friend ids
 * go to the game server through SocialServiceProxy. The failed flag is set by AuthCallback and
 * read by AuthFailed.
 */
using Veltelix.Common;

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook;


using Social;

namespace Social
{
	public class FacebookSocialPlugin : IBasicSocialPlugin
	{
		/// <summary>
		/// Passed to FB.Login as a single comma-separated string.
		/// </summary>
		private const string PERMISSIONS = "publish_actions,user_friends"; 
		
		/// <summary>
		/// Set true by AuthCallback when login ends without a session, cleared by Auth and Update,
		/// and read by AuthFailed.
		/// </summary>
		private bool failed;
		/// <summary>
		/// Makes FBOpenGraph.InitEvents run only once per instance, on the first friend update.
		/// </summary>
		private bool eventsInit;
		/// <summary>
		/// Static, so one successful FB.Init covers every instance; it is set only inside the
		/// FB.Init callback.
		/// </summary>
		private static bool inited = false;
		
		/// <summary>
		/// Stored by GetPlayerData and invoked later by OnGetUserData and PictureLoadedCallback, so
		/// a newer request overwrites them before an older one finishes.
		/// </summary>
		getUserDataDelegate _callback;
    	getUserDataErrorDelegate _errCallback;
		
		public FacebookSocialPlugin()
		{ 
			failed = false;
			eventsInit = false;
			_callback = null;
    		_errCallback = null;
		}

		/// <summary>
		/// A null action returns without initializing anything. Once init has completed, the action
		/// runs synchronously; otherwise it runs inside the FB.Init completion callback.
		/// </summary>
		private static void InitAndDoIt(Facebook.InitDelegate doIt)
		{
			if (doIt == null)
				return;
			
			if (inited)
			{
				doIt();
			}
			else
			{
				FB.Init(delegate()
				{
					inited = true;
					doIt();
				});
			}
		}

		public static void FBInitForAdsAndPublishInstall()
		{
			InitAndDoIt(() => {
				FB.ActivateApp();
			});
		}
		
		public static void FBLogEvent(string fbEvent)
		{
			InitAndDoIt(() => {
					FB.AppEvents.LogEvent(fbEvent);
			});
		}
		/// <summary>
		/// Clears the auth failure flag, then pulls the friend list once the SDK is ready.
		/// </summary>
		public virtual void Update ()
		{
			failed = false;
			
			InitAndDoIt(() => {
				UpdateFriends();	
			});
		}
		
		void UpdateFriends()
		{ 
			if (!eventsInit)
			{
				FBOpenGraph.Instance.InitEvents();
				eventsInit = true;
			}
			
			// Requests only the id field; the reply is parsed by UpdateFriendsCallback.
			FB.API("/me/friends?fields=id", HttpMethod.GET, UpdateFriendsCallback);	
		}
		
		public virtual void PublishAction (string actionstring, FacebookDelegate callback, Dictionary<string, string> param)
		{  
			InitAndDoIt(() => {
					FB.API(actionstring, HttpMethod.POST, callback, param);
			});
		}
		
		/// <summary>
		/// Reads the "data" array of the reply and collects each entry's "id", e.g.
		/// {"data":[{"id":"1"},{"id":"2"}]} yields ["1","2"]. The list goes to the server under
		/// network key "fb", and the server status is only logged.
		/// </summary>
		void UpdateFriendsCallback(FBResult response)
		{
			if (response.Error == null)
			{
				var dict = Json.Deserialize(response.Text) as Dictionary<string, object>; 
				List<string> ids = new List<string>();
				
				List<object> data = new List<object>();
				data = (List<object>)dict["data"];
				foreach (Dictionary<string, object> e in data)
				{
					ids.Add((string)e["id"]);	
				}

				SocialServiceProxy.remoteInstance.UpdateFriendList("fb", ids, delegate(SharedConsts.ServerResponseCodes status)
				{
					if(status == SharedConsts.ServerResponseCodes.OK)
					{
						Debug.Log("friends updated!");
					}
					else
					{
						Debug.LogError("friends update error + "+ status);
					}
				});
			}
			else
			{
				Debug.LogError("UpdateFriendsFailed" + response.Error);
			}
		}
			
		/// <summary>
		/// If a session already exists, FB.Login is not called, AuthCallback does not run, and
		/// failed stays false from the reset above.
		/// </summary>
		public virtual void Auth()
		{
			failed = false;
		    InitAndDoIt(() => {
				if (!FB.IsLoggedIn)
				{
					FB.Login(PERMISSIONS, AuthCallback);
				}
			});
		}
		
		/// <summary>
		/// The callbacks are stored inside the deferred action, so they are replaced only after
		/// init completes.
		/// </summary>
		public virtual void GetPlayerData(getUserDataDelegate callback, getUserDataErrorDelegate errorCallback)
    	{
			InitAndDoIt(() =>{
				_callback = callback;
    	    	_errCallback = errorCallback;
    	    	FB.API("/me?fields=id,first_name,last_name,gender,picture,locale", HttpMethod.GET, OnGetUserData);
			});
    	}

    	////response from API about user
    	private void OnGetUserData(FBResult response)
    	{
    	    // An error string, null or empty, counts as success. Missing keys or wrong value types
    	    // in the profile throw inside the try, and they go to _errCallback with an empty
    	    // string and 0.
    	    if(string.IsNullOrEmpty(response.Error))
    	    {
    	        try 
				{ 
	                SocialNetworkUserData userData = null;
	                var dict = Facebook.MiniJSON.Json.Deserialize(response.Text) as Dictionary<string, object>;
	                userData = new SocialNetworkUserData();
	                userData.sn_uid = dict["id"].ToString();
	                // First and last names are joined with a space, e.g. "Ann" + "Lee"
	                // gives "Ann Lee".
	                userData.name = ((string)dict["first_name"] + " " + (string) dict["last_name"]).Trim();
	                userData.gender =   (string)dict["gender"];
	                userData.locale = (string)dict["locale"];
					// Setting redirect=false makes the picture endpoint answer with JSON rather
					// than the image. The partly filled userData is captured by the lambda and
					// completed in PictureLoadedCallback.
					FB.API("/me/picture?width=200&height=200&redirect=false",  HttpMethod.GET, delegate(FBResult r){ PictureLoadedCallback(userData, r); });
	                
					
				} catch (Exception ex) {
					Debug.LogError("Facebook response: " + response.Text);
					Debug.LogError("Facebook exception: " + ex.Message);
					Debug.LogError("Facebook exception: " + ex.StackTrace);
					if(_errCallback!=null) 
					{ 
						_errCallback(ex.Message, string.Empty, 0); 
					 	
					}
				}
    	    }
    	    else
    	    {
    	        Debug.LogError("Facebook error:" + response.Error);
    	        if(_errCallback!=null) 
				{ 
					_errCallback(response.Error, string.Empty, 0); 
				}
    	    }
    	}

		
		/// <summary>
		/// Success is judged by FB.IsLoggedIn after the login attempt, not by result.Error.
		/// </summary>
		public void AuthCallback(FBResult result)
    	{
			if (FB.IsLoggedIn)
			{
				AppsFlyer.TrackEvent(AppsFlyer.TrackingEvent.FacebookConnected);
				Debug.Log ("Logged in as " + (FB.UserId));
				Debug.Log(string.Format("[CurrentFBDebug] token expires in {0}", FB.AccessTokenExpiresAt));
			}
			else
			{
				Debug.Log("User cancelled login");
    	        Debug.Log("result.text:" + result.Text);
    	        Debug.Log("result.error:" + result.Error);
    	        failed = true;
			}
    	}
		
		/// <summary>
		/// Reads the SDK token directly without going through InitAndDoIt.
		/// </summary>
		public virtual string GetAccessToken()
		{
			return FB.AccessToken;
		}
		
		public virtual void Logout()
		{
			if (FB.IsLoggedIn)
			{
				FB.Logout();
			}
		}
		
		/// <summary>
		/// Logs the session state and token expiry, then returns FB.IsLoggedIn read again.
		/// </summary>
		public virtual bool IsSessionValid()
		{
			var recv = FB.IsLoggedIn;
			Debug.Log(string.Format("[CurrentFBDebug]IsSessionValid: {0}", recv));
			if (recv)
			{
				Debug.Log(string.Format("[CurrentFBDebug]token expires in {0}", FB.AccessTokenExpiresAt));
				
			}
			return FB.IsLoggedIn;
		}
		
		public virtual bool AuthFailed()
		{ 
			return failed;
		}
		
		public virtual void UnlockUchievment(AchievementData ad)
		{
			// Achievements without a Facebook id are only logged and are not sent to FBOpenGraph.
			if(!string.IsNullOrEmpty(ad.FBId))
			{
				FBOpenGraph.Instance.UnlockAchievment(ad.FBId);
			}
			else
			{
				Debug.LogWarning("[Achievments]Facebook id is null or empty");
			}
		}
		
		/// <summary>
		/// The invite text comes from the TextStorage key "fb_invite_text"; the SDK's result goes
		/// straight to the caller's callback, which may be null.
		/// </summary>
		public virtual void AppReqest(FacebookDelegate callback = null)
		{
			InitAndDoIt(() => {
    		    FacebookDelegate invitationSended = callback;
    		    FB.AppRequest(TextStorage.GetText("fb_invite_text"), null, null, null, null, string.Empty, string.Empty, invitationSended);
			});
		}
		
		/// <summary>
		/// The callback gets "" when the object id is empty, the request fails, "image" is an empty
		/// list, or parsing throws; otherwise it gets the first image's url. For example,
		/// {"image":[{"url":"a"},{"url":"b"}]} gives "a".
		/// </summary>
		public void GetObjectPicture(string objectId, Action<string> callback)
		{
			getOGObject(objectId,  delegate(Dictionary<string,object> data) {
    	        
				if(data == null)
    	        {
    	            if(callback!=null) callback("");
    	            return;
    	        }
    	        try
    	        {				
    	            List<object> list = (List<object>)data["image"];
    	            if(list.Count < 1) 
					{
						if(callback!=null) callback("");
						return;
					}
					
					Dictionary<string, object> entry = list[0] as Dictionary<string, object>;
					if(callback!=null) callback((string)entry["url"]);
    	        }
    	        catch (Exception ex)
    	        {
    	            Debug.LogError("Facebook exception: " + ex.Message);
    	            Debug.LogError("Facebook exception: " + ex.StackTrace);
    	            if(callback!=null) callback("");
    	        }
    	      
	        });
		}
		
		/// <summary>
		/// An empty id returns null without a request. If the callback itself throws while handling
		/// the parsed dictionary, the catch calls it a second time with null.
		/// </summary>
		private void getOGObject(string objectId, Action<Dictionary<string, object>> callback)
    	{
    	    if(string.IsNullOrEmpty(objectId))
    	    {
    	        if(callback!=null) callback(null);
    	        return;
    	    }
    	    FB.API(objectId, HttpMethod.GET, delegate(FBResult result) {
	
    	        if(result.Error == null)
    	        {
    	            Debug.Log("GetOGObjectResponse result" + result.Text);
					var dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
    	            try
    	            {
    	                if(callback!=null)
    	                    callback(dict);
    	            }
    	            catch (Exception ex)
    	            {
    	                Debug.LogError("Facebook exception: " + ex.Message);
    	                Debug.LogError("Facebook exception: " + ex.StackTrace);
    	                if(callback!=null) callback(null);
    	            }
    	        }
    	        else
    	        {
    	            Debug.LogError("GetOGObjectResponseFailed er" + result.Error);
    	            Debug.LogError("GetOGObjectResponseFailed txt" + result.Text);
    	            if(callback!=null) callback(null);
    	        }
	        });
    	}
		
		public void shareCreature(UnitInstance ui, Action<bool> shareResult)
        {
            // A null unit is ignored, and shareResult is not invoked.
            if(ui!=null) FBOpenGraph.Instance.ShareCreature(ui, shareResult);
        }
        /// <summary>
        /// Opens the SDK feed dialog with the link fields filled in and every other field empty;
        /// the outcome is only logged by PublishResponse.
        /// </summary>
        private void share(string name, string description, string iconLink, string link)
    	{
			Debug.Log(string.Format("[FBShare]Sharing args: name {0}, description {1}, iconLink {2}, link {3}",
			                        name, description, iconLink, link));

			FB.Feed(string.Empty, link: link, linkName: name, linkCaption: string.Empty,
			             linkDescription: description, picture: iconLink, 
			             mediaSource: string.Empty, actionName: string.Empty, 
			             actionLink: string.Empty, reference: string.Empty, callback: PublishResponse);
    	}
		
		public void PublishResponse(FBResult result)
    	{
    		if(result.Error == null) {
    			Debug.Log("PostSomething result" + result.Text);
    		} else {
    			Debug.LogError("PostSomethingFailed er" + result.Error);
    			Debug.LogError("PostSomethingFailed txt" + result.Text);
    		}
    	}

		/// <summary>
		/// Unlike PublishAction, this calls FB.API without InitAndDoIt. An empty toId returns
		/// without calling the callback.
		/// </summary>
		public virtual void PublishFeed (string toId, FacebookDelegate callback, Dictionary<string, string> param)
		{ 
			if(string.IsNullOrEmpty(toId))
				return;
			
			FB.API(toId + "/feed?", HttpMethod.POST, callback, param);
		}

		/// <summary>
		/// board.FBId only decides whether to report at all. The score is posted to "&lt;player's
		/// fb id&gt;/scores" through PublishAction, e.g. score 1500 is sent as the parameter
		/// score="1500".
		/// </summary>
		public void ReportScore(LeaderboardData board, long score)
    	{
    	    string id = board.FBId;
    	    if(string.IsNullOrEmpty(id)) return;
    	    
    	    String url = GameCore.Session.SocialManager.socialNetworks.fb.id + "/scores";
    	    Dictionary<string,string> param = new Dictionary<string, string>();
    	    param.Add("score",score.ToString());
    	    PublishAction(url, delegate(FBResult resp) {
    	        if(resp != null)
    	        {
    	            if(resp.Error == null)
    	            {
    	                Debug.Log("Got response from FB score: " + resp.Text);
    	            }
    	            else
    	            {
    	                Debug.LogError("UpdateFriendsFailed" + resp.Error);
    	            }
    	        }
    	        else
    	        {
    	            Debug.LogError("NoResponse from FB");
    	        }
    	    }, param);
    	}
	
    	#region Private methods
    	/// <summary>
    	/// Completes the user data from the picture reply's "data" object. Success goes to
    	/// _callback; a request error or a parse exception goes to _errCallback.
    	/// </summary>
    	private void PictureLoadedCallback(SocialNetworkUserData userData, FBResult response)
    	{
    	    if(string.IsNullOrEmpty(response.Error))
    	    {
    	        try
    	        {
    	            var dict = Facebook.MiniJSON.Json.Deserialize(response.Text) as Dictionary<string, object>;
    	            var data = (System.Collections.IDictionary)dict["data"];
    	            // is_user_photo holds the is_silhouette flag, so true here means a placeholder
    	            // picture and photo is left empty.
    	            var is_user_photo = (bool)data["is_silhouette"];
					if(!is_user_photo) {
						userData.photo = (string)data["url"];
					} else {
						userData.photo = string.Empty;
					}
    	            Debug.Log("[FB]" + userData.photo);
    	            if(_callback!=null) _callback(userData);
    	        }
    	        catch (Exception ex)
    	        {
    	            Debug.LogError("Facebook exception: " + ex.Message);
    	            Debug.LogError("Facebook exception: " + ex.StackTrace);
    	            if(_errCallback!=null) _errCallback(ex.Message, string.Empty, 0);
    	        }
    	    }
    	    else
    	    {
    	        Debug.LogError("Facebook error: " + response.Error);
    	        if(_errCallback!=null) _errCallback(response.Error, string.Empty, 0); 
    	    }
    	}	
    #endregion

	}
}
