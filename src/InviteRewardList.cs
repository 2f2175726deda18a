/*
 * Lists Facebook invite rewards and starts friend invites. initRewards requests the reward bundle
 * once; on success it shows the successful-invite count, sorts rewards by required count and adds
 * one row per reward, all sharing one response object. The invite button checks the session and
 * the fb network status. OK sends an app request at once; Disconnected offers a login dialog that
 * continues with the request; any other status points to the social networks window. The request
 * result's recipient ids are broadcast as FriendsInvitesSend.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;
using System;
using Object = UnityEngine.Object;

public class InviteRewardList : ScrollableList<InviteRewardData, InviteFriendsNode> 
{
    #region PUBLIC FIELDS

    public Logic.FBRewardsBundleRequestLogicTask fbRewardsRequestTask { get; set; }

    #endregion

    #region SERIALIZE FIELD

    [SerializeField]
    UILabel _statusLabel;

    [SerializeField]
    UIButton2 _inviteButton;

    #endregion

    /// <summary>
    /// Every top-level key starting with "to" is read as a list of recipient ids, each turned into
    /// a string. Example: {"to":["1","2"]} gives ids "1" and "2".
    /// </summary>
    void facebookCallback(FBResult result)
    {
        var rlt = result.Text;
        var data = MiniJSON.Json.Deserialize(rlt) as Dictionary<string, object>;
        List<string> ids = new List<string>();
        Debug.Log("[OpenGraph] " + rlt);
        foreach (var item in data)
        {
            if (item.Key.StartsWith("to"))
            {
                var dic = item.Value as List<object>;
                foreach (var friend in dic)
                {
                    var id = friend.ToString();
                    Debug.Log("[OpenGraph] id " + id);
                    ids.Add(id);
                }
            }
        }

        GameCore.Session.globalEventSystem.dispatch(new Ether.Events.FriendsInvitesSend(ids), false);
    }

    void _onFriendsInvite()
    {
        Action onInvite = (() =>
                               {
                                   ((Social.FacebookSocialPlugin)GameCore.Session.SocialManager.GetSocilaPluginByPrefix("fb"))
                                    .AppReqest(facebookCallback);
                               });


        // With an invalid session the click does nothing.
        if (GameCore.Session.IsValid)
        {
            var networkStatus = GameCore.Session.SocialManager.GetNetworkStatus("fb");

            if (networkStatus == Social.NetworkStatus.OK)
            {
                onInvite();

                return;
            }

            if (networkStatus == Social.NetworkStatus.Disconnected)
            {
                // Disconnected: a confirm dialog hands onInvite to the connect window as its
                // callback, so the request can follow the login.
                EtherGUI.LogicTasksWrap.queueDialogMessageTask(Veltelix.Common.TextStorage.GetText("need_to_log_into_facebook"),
                                                                Veltelix.Common.TextStorage.GetText("Sign_key"),
                                                                Veltelix.Common.TextStorage.GetText("Cancel_key"),
                                                                () =>
                                                                {
                                                                    EoUIRoot.get<SocialConnectWindow>().show("fb", onInvite);

                                                                    EoUIRoot.get<UIDialogBox>().hide();
                                                                },
                                                                () =>
                                                                {
                                                                    EoUIRoot.get<UIDialogBox>().hide();
                                                                });

                return;
            }

            EtherGUI.LogicTasksWrap.queueInfoMessageTask(Veltelix.Common.TextStorage.GetText("facebook_disabled_problem"),
                                                         Veltelix.Common.TextStorage.GetText("explore_buttton"), string.Empty,
                                                         () =>
                                                         {
                                                             EoUIRoot.get<SocialNetworksWindow>().show();
                                                         });
        }
    }

    public void initRewards()
    {
        // The "..." placeholder is shown only before the first request.
        if (fbRewardsRequestTask == null)
        {
            _statusLabel.applyLocalizeDefault("...");
        }

        Action<Logic.FBRewardsBundleRequestLogicTask> onSuccess = (response) =>
        {
            _statusLabel.applyLocalizeDefault(response.successfulInvitesCount);

            // Ascending by required count, so counts 10, 1, 5 become rows 1, 5, 10.
            response.rewardBundle.invitesRewards.Sort((SharedTypes.FBInvitesReward i1, SharedTypes.FBInvitesReward i2) => 
                {
                    return i1.count.CompareTo(i2.count);
                });

            foreach(var reward in response.rewardBundle.invitesRewards)
            {
                dataList.addLast(new InviteRewardData()
                    {
                        reward = reward,
                        serverResponse = response
                    });
            }

            updateList(0, false);
        };

        // The task is created only once; later calls add no rows, so rewards are never listed
        // twice.
        if (fbRewardsRequestTask == null)
        {
            fbRewardsRequestTask = new Logic.FBRewardsBundleRequestLogicTask(onSuccess);
            GameCore.Session.TaskManager.addTask(fbRewardsRequestTask);
        }
    }

    protected override void onAwake()
    {
        base.onAwake();
        _inviteButton.onAction += _onFriendsInvite;
    }
}
