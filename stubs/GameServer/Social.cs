// Stand-in for the game's server (not the game's real server): see Server.cs.
using System.Collections.Generic;
using SharedTypes;
using static Spark;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>The player's name on each social network bound to the account, by prefix.</summary>
        [Member(201)] public Dictionary<string, string> SocialNames { get; set; } = new Dictionary<string, string>();

        /// <summary>The gifts the player sent on the current day (UTC), until its end (TimeStamp).</summary>
        [Member(202)] public GiftRestrictions Gifts { get; set; } = new GiftRestrictions();

        /// <summary>The installation (device) that the player's push notifications go to; null if none.</summary>
        [Member(203)] public string PushInstallation { get; set; }
    }

    /// <summary>
    /// What the social calls keep beside the calls themselves: friend requests and gifts as their events
    /// are delivered, friendships and the news of them, what a player shows to others, and the calls for
    /// Facebook players and push notifications.
    /// </summary>
    public static class SocialCalls
    {
        // PlayerWebEventData's member msgType.
        const ushort EventType = 4;

        /// <summary>
        /// An event delivered from one player to another: a friend request waits for the receiver's answer
        /// (AddFriend or DeclineInvite); a gift counts among the sender's gifts of the day.
        /// </summary>
        public static void Delivered(Player sender, Player receiver, byte[] e)
        {
            switch ((EVENT_MESSAGE_TYPES)SyncBlob.GetUInt(e, EventType))
            {
                case EVENT_MESSAGE_TYPES.FRIEND_INVITE:
                    if (!receiver.Friends.Contains(sender.ClientId) && !receiver.FriendRequests.Contains(sender.ClientId))
                        receiver.FriendRequests.Add(sender.ClientId);
                    break;
                case EVENT_MESSAGE_TYPES.FRIEND_GIFT:
                    GiftRestrictions gifts = GiftsToday(sender);
                    gifts.GiftCounter++;
                    gifts.GiftedFriends.Add(receiver.ClientId);
                    break;
            }
        }

        /// <summary>The gifts the player sent today; a new day starts with none.</summary>
        public static GiftRestrictions GiftsToday(Player player)
        {
            int now = Services.Now();
            if (player.Gifts.TimeStamp < now)
                player.Gifts = new GiftRestrictions { TimeStamp = (now / GiftRestrictions.SECONDS_IN_DAY + 1) * GiftRestrictions.SECONDS_IN_DAY };
            return player.Gifts;
        }

        /// <summary>The two players become friends; each is told (FRIEND_UPDATE), so its client fetches its friends again.</summary>
        public static void Befriend(Player player, Player friend)
        {
            if (player.Friends.Contains(friend.ClientId))
                return;
            player.FriendRequests.Remove(friend.ClientId);
            friend.FriendRequests.Remove(player.ClientId);
            player.Friends.Add(friend.ClientId);
            friend.Friends.Add(player.ClientId);
            Events.Send(player, EVENT_MESSAGE_TYPES.FRIEND_UPDATE, null);
            Events.Send(friend, EVENT_MESSAGE_TYPES.FRIEND_UPDATE, null);
        }

        /// <summary>
        /// The player as others see it: the name and avatar the player goes by, the furthest main
        /// mission unlocked and the deck, slot by slot (from the stats and units the player synced).
        /// </summary>
        public static FriendInfo Info(Player player)
        {
            ArmyDescription army = Arena.Army(player);
            return new FriendInfo
            {
                friend_Id = player.ClientId,
                name = army.armyName,
                avatar = army.armyIcon,
                MaxUnlockedMissionId = Arena.Stats(player).MaxUnlockedMainMissionId,
                deck = army.deck,
            };
        }

        /// <summary>addPlayerFB: the player, once bound to Facebook, counts among its Facebook players.</summary>
        public static Reply AddPlayerFB(Call c)
        {
            return Reply.Status(c.Player.Social.ContainsKey("fb") ? SharedConsts.ServerResponseCodes.OK : SharedConsts.ServerResponseCodes.LogicError);
        }

        /// <summary>CleanParseInstalls: the installation the client names is now the only one the player's pushes go to.</summary>
        public static Reply CleanParseInstalls(Call c)
        {
            c.Player.PushInstallation = c.Arg<string>();
            return Reply.Ok();
        }

        /// <summary>SendMePush: a push to the player's installation; the answer names it.</summary>
        public static Reply SendMePush(Call c)
        {
            if (string.IsNullOrEmpty(c.Player.PushInstallation))
                return Reply.Status(SharedConsts.ServerResponseCodes.NoData);
            c.Server.Log("push to " + c.Player.PushInstallation);
            return Reply.Ok(c.Player.PushInstallation);
        }
    }
}
