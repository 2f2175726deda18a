/*
 * Keeps the client's social state: friend lists, linked social-network data, per-network
 * connection status, lazily created social plugins and a queue of accepted or rejected friend
 * invites. ProceedSyncCheck is meant to be called every tick. Every CHECK_FRIENDS_SYNC_CYCLE it
 * fetches friend lists and social data from the server until each has succeeded once, and sends
 * the queued invite results, dropping each one the server answers with OK. Friend requests and
 * gifts go out as player web events through the session's ServerEventsManager. Achievements,
 * scores and logout are passed on only to plugins whose network status is OK. Clear returns the
 * manager to its just-built, unsynced state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedTypes;
using Social;
using Ether.Events;

namespace Logic
{
    public class SocialManager
    {
        public const string LEADERBOARD_ID = "YOUR_LEADERBOARD_ID";

        private const double CHECK_FRIENDS_SYNC_CYCLE = 30; //30s

        /// <summary>
        /// Countdown to the next sync pass; starting at 0 makes the first ProceedSyncCheck call run
        /// a pass at once.
        /// </summary>
        private double _checkFriendsIn = 0;
        public String RegisteredName = string.Empty;

        /// <summary>
        /// Handling results from client. 
        /// </summary>
        private List<InviteResult> _resultsBeingHandled;

        public SocialManager()
        {
            _activeSocial = new Dictionary<string, Social.IBasicSocialPlugin>();
            _networkStatuses = new Dictionary<string, NetworkStatus>();

            _socialNetworks = new SharedTypes.SocialAggregator();
            _friendLists = new SharedTypes.FriendInfoLists();
            InvRes = new List<InviteResult>();
            _resultsBeingHandled = new List<InviteResult>();
            friendsSynced = false;
            socialsSynced = false;
        }
        /// <summary>
        /// Raised after each successful friend-list fetch, after friendLists is replaced and the
        /// update event is dispatched.
        /// </summary>
        public event Action onFriendsSynced;


        /// <summary>
        /// Holds invite results to be sent to the server
        /// </summary>
        private List<SharedTypes.InviteResult> InvRes { get; set;}
        
        /// <summary>
        /// Only queues the answer; the server is contacted on the next sync pass in
        /// ProceedSyncCheck.
        /// </summary>
        public void AcceptFriendInvite(uint friendId)
        {
            InvRes.Add(new InviteResult(true, friendId));
        }
        
        public void RejectFriendInvite(uint friendId)
        {
            InvRes.Add(new InviteResult(false, friendId));
        }

        /// <summary>
        /// Removes a friend from the friend list
        /// </summary>
        public void RemoveFriend(uint friendId)
        {
            // friendLists can be replaced by a server result, so both it and its list are checked
            // before removing; every entry with this id is removed, and a missing id leaves the
            // list unchanged.
            if (friendLists != null && friendLists.friendList != null)
            {
                friendLists.friendList.RemoveAll(x => x.friend_Id == friendId);
            }
        }

        
        /// <summary>
        /// With the countdown at 0, the next ProceedSyncCheck drops it to or below zero and runs a
        /// sync pass on that call.
        /// </summary>
        public void resetSyncTimer()
        {
            _checkFriendsIn = 0;
        }

        SocialAggregator _socialNetworks;
        FriendInfoLists _friendLists;

        public SocialAggregator socialNetworks
        {
            get
            {
                return _socialNetworks;
            }
            set
            {
                _socialNetworks = value;
            }
        }

        public FriendInfoLists friendLists
        {
            get
            {
                return _friendLists;
            }
            set
            {
                _friendLists = value;
            }
        }

        /// <summary>
        /// Statuses for prefixes rejected by SocialType.IsValidPrefix are silently ignored;
        /// otherwise the value is added or overwritten.
        /// </summary>
        public void SetNetworkStatus(String snPrefix, NetworkStatus ss)
        {
            if (SocialType.IsValidPrefix(snPrefix))
                if (_networkStatuses.ContainsKey(snPrefix))
                {
                    _networkStatuses[snPrefix] = ss;
                }
                else
                {
                    _networkStatuses.Add(snPrefix, ss);
                }
        }

        /// <summary>
        /// Prefixes never set, or ignored by SetNetworkStatus, read as Disconnected, so the plugin
        /// loops below skip them.
        /// </summary>
        public NetworkStatus GetNetworkStatus(String sn_prefix)
        {
            if (_networkStatuses.ContainsKey(sn_prefix))
            {
                return _networkStatuses[sn_prefix];
            }
            return NetworkStatus.Disconnected;
        }

        public bool friendsSynced;
        bool socialsSynced;
        /// <summary>
        /// Every CHECK_FRIENDS_SYNC_CYCLE of summed deltaTime runs one pass. Friend lists and
        /// social data are fetched until each has succeeded once, and every queued invite result is
        /// sent on each pass until the server acknowledges it. The time argument isn't read.
        /// </summary>
        public void ProceedSyncCheck(double deltaTime, double time)
        {
            _checkFriendsIn -= deltaTime;

            if (_checkFriendsIn <= 0)
            {
                _checkFriendsIn = CHECK_FRIENDS_SYNC_CYCLE;

                // The countdown is reset before this check, so an invalid session waits a full
                // cycle before the next try rather than retrying every tick.
                if (!GameCore.Session.IsValid) return;

                if (!friendsSynced)
                {
                    // Any non-OK status only logs a warning; friendsSynced stays false, so the
                    // fetch is repeated on the next pass.
                    SocialServiceProxy.remoteInstance.getFriendLists((FriendInfoLists res, SharedConsts.ServerResponseCodes status) =>
                        {
                            switch (status)
                            {
                                case SharedConsts.ServerResponseCodes.OK:
                                    friendLists = res;
                                    friendsSynced = true;
                                    // The dispatched event carries the new friend count, read from
                                    // the list just received.
                                    GameCore.Session.globalEventSystem.dispatch(new FriendListUpdateEventData(friendLists.friendList.Count));
                                    if (onFriendsSynced != null)
                                        onFriendsSynced();
                                    break;
                                default:
                                    UnityEngine.Debug.LogWarning("getFriendLists status :" + status);
                                    break;
                            }
                        }
                    );
                }

                if (!socialsSynced)
                {
                    // On OK the social data is stored and a SocialValidationTask is queued; on
                    // failure socialsSynced stays false, so the fetch is repeated on the next
                    // cycle.
                    SocialServiceProxy.remoteInstance.GetSocialData((SocialAggregator res, SharedConsts.ServerResponseCodes status) =>
                        {
                            switch (status)
                            {
                                case SharedConsts.ServerResponseCodes.OK:
                                    socialNetworks = res;
                                    GameCore.Session.TaskManager.addTask(new SocialValidationTask());
                                    socialsSynced = true;
                                    break;
                                default:
                                    UnityEngine.Debug.Log("GetSocialData result: " + status);
                                    break; ;
                            }
                        }
                    );
                            
                }

                if (InvRes.Count != 0)
                {
                    foreach (var ir in InvRes)
                    {
                        // The callbacks close over this per-iteration copy so each one removes
                        // exactly the invite it sent.
                        InviteResult local_ir = ir;

                        if (ir.Accepted)
                        {
                            SocialServiceProxy.remoteInstance.AddFriend("ingame", local_ir.FriendId, (SharedConsts.ServerResponseCodes status) =>
                                {
                                    switch (status)
                                    {
                                        case SharedConsts.ServerResponseCodes.OK:
                                            // Only an OK response removes the entry; other
                                            // statuses leave it queued, so it is sent again on the
                                            // next pass.
                                            InvRes.Remove(local_ir);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            );
                        }
                        else
                        {
                            SocialServiceProxy.remoteInstance.DeclineInvite(local_ir.FriendId, (SharedConsts.ServerResponseCodes status) =>
                                {
                                    switch (status)
                                    {
                                        case SharedConsts.ServerResponseCodes.OK:
                                            InvRes.Remove(local_ir);
                                            break;
                                        default:
                                            break;
                                    }


                                }
                                );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restrictions whose timestamp is earlier than the current Unix time are reset;
        /// friendLists must be non-null when this is called.
        /// </summary>
        public void CheckGiftRestrictions()
        {
            if (friendLists.Restrictions.TimeStamp < TimeManager.getUnixTime() )
            {
                friendLists.Restrictions.Reset();
            }
        }

        Dictionary<String, Social.IBasicSocialPlugin> _activeSocial;
        Dictionary<String, NetworkStatus> _networkStatuses;

        /// <summary>
        /// A prefix counts as active only after GetSocilaPluginByPrefix has created a plugin for
        /// it; Clear empties this set.
        /// </summary>
        public bool SocialActive(String sn_prefix)
        {
            return _activeSocial.ContainsKey(sn_prefix);
        }

        /// <summary>
        /// Friend lists are replaced with an empty object rather than nulled, so members that read
        /// _friendLists directly keep working after a clear.
        /// </summary>
        public void Clear()
        {
            _activeSocial.Clear();
            _networkStatuses.Clear();
            InvRes.Clear();
            friendsSynced = false;
            socialsSynced = false;
            socialNetworks = null;
            _friendLists = new FriendInfoLists();
            _resultsBeingHandled.Clear();
            
        }

        /// <summary>
        /// Returns the cached plugin if there is one, otherwise creates one for the Facebook or
        /// Google Play prefix and caches it. The Game Center prefix and unknown prefixes return
        /// null and are never cached, so they are looked up again on every call.
        /// </summary>
        public Social.IBasicSocialPlugin GetSocilaPluginByPrefix(String sn_prefix)
        {
            Social.IBasicSocialPlugin sh = null;
            if (_activeSocial.TryGetValue(sn_prefix, out sh))
            {
                return sh;
            }

            switch (sn_prefix)
            {
                case SocialType.SOC_PREFIX_FACEBOOK:
                    sh = new Social.FacebookSocialPlugin();
                    break;
                case SocialType.SOC_PREFIX_GOOGLE_PLAY:
                    sh = new Social.GooglePlaySocialPlugin();
                    break;
                case SocialType.SOC_PREFIX_GAMECENTER:
                    break;
                default:
                    break;
            }

            if (sh != null)
            {
                _activeSocial.Add(sn_prefix, sh);
            }
            return sh;
        }

        /// <summary>
        /// Only plugins whose network status is OK are logged out; statuses and cached plugins stay
        /// as they are.
        /// </summary>
        public void TotalLogout()
        {
            foreach (var plugin in _activeSocial)
            {
                if (GetNetworkStatus(plugin.Key) == NetworkStatus.OK) 
                    plugin.Value.Logout();
            }
        }

        public void UnlockAchievment(AchievementData ad)
        {
            foreach (var plugin in _activeSocial)
            {
                if (GetNetworkStatus(plugin.Key) == NetworkStatus.OK)
                    plugin.Value.UnlockUchievment(ad);
            }
        }
        public void ReportScore(LeaderboardData ld, Int64 score)
        {
            foreach (var plugin in _activeSocial)
            {
                if (GetNetworkStatus(plugin.Key) == NetworkStatus.OK)
                    plugin.Value.ReportScore(ld, score);
            }
        }

        /// <summary>
        /// Sends our id, name and avatar as a FRIEND_INVITE event addressed to clientId and records
        /// the request in PendingRequests; nothing is sent when the session is invalid.
        /// </summary>
        public void SendFriendRequest(uint clientId)
        {
            if (!GameCore.Session.IsValid) return;

            FriendInfoShort me = new FriendInfoShort();
            me.friend_Id = GameCore.clientId;
            me.name = UserData.Stats.PlayerName;
            me.avatar = UserData.Stats.Avatar;

            FriendInvaiteEventMessage msg = new FriendInvaiteEventMessage(me);
            
            PlayerWebEventData sep = new PlayerWebEventData();
            sep.receiverId = clientId;
            sep.senderId = GameCore.clientId;
            sep.msgType = EVENT_MESSAGE_TYPES.FRIEND_INVITE;

            sep.serializeToBytes(msg);
            GameCore.Session.ServerEventsManager.AddEvent(sep);

            _friendLists.PendingRequests.Add(new PendingRequestInfo() { id = clientId, name = UserData.Stats.PlayerName });
        }

        /// <summary>
        /// Like SendFriendRequest, but the event type is FRIEND_GIFT and no pending entry is
        /// recorded.
        /// </summary>
        public void SendGift(uint clientId)
        {
            if (!GameCore.Session.IsValid) return;

            FriendInfoShort me = new FriendInfoShort();
            me.friend_Id = GameCore.clientId;
            me.name = UserData.Stats.PlayerName;
            me.avatar = UserData.Stats.Avatar;
            
            PlayerWebEventData se = new PlayerWebEventData();
            se.receiverId = clientId;
            se.senderId = GameCore.clientId;
            se.msgType = EVENT_MESSAGE_TYPES.FRIEND_GIFT;

            se.serializeToBytes(new FriendGiftEventMessage(me));
            GameCore.Session.ServerEventsManager.AddEvent(se);
        }
    }
}
