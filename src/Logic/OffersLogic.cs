/*
 * Decides when to request each kind of offer from the server, and keeps the player's saved
 * per-offer states in step with the offers the server sends. Each trigger checks its own
 * preconditions, such as a finished tutorial, being online, a valid session, config flags, boss
 * availability or an existing task of the same type, then queues a logic task on the session task
 * manager. Saved OfferState entries are created on demand by getOfferState and pruned by
 * updateOfferStates. decrCooldown lowers their cooldowns only when the offer's mission range
 * contains the player's progress, compared by episode index and then main-mission index.
 */
using System;
using System.Collections.Generic;
using SharedTypes;
using Logic;
using System.Linq;
using UnityEngine;
using Common.Logger; using Common;

namespace Logic
{
public static class OffersLogic
{
    static readonly Logger _log = Logger.@get(typeof(OffersLogic),false);

    /// <summary>
    /// Session id of the last per-mission offer request; it limits that offer to once per session.
    /// </summary>
    public static string LastSessionId {get; set;}

    /// <summary>
    /// Find-or-create: a missing state is made with zero counters and appended to the saved list,
    /// so even a lookup grows the list.
    /// </summary>
    public static OfferState getOfferState(int offerId)
    {
        OfferState offerState;
        offerState = UserData.Stats.OfferStateList.FirstOrDefault(s => s.offerId == offerId);

        if (offerState == null)
        {
            offerState = OfferState.create(offerId);
            UserData.Stats.OfferStateList.Add(offerState);
        }

        return offerState;
    }

    /// <summary>
    /// Each listed offer gets its slot and mission range refreshed. Every saved state whose id is
    /// absent from the bundle is removed, along with its purchase count and cooldown. An empty
    /// bundle clears the list.
    /// </summary>
    public static void updateOfferStates(OfferBundle offerBundle)
    {
        HashSet<int> validList = new HashSet<int>();;
        foreach (OfferPackage offerPackage in offerBundle.offersList)
        {
            OfferState offerState = getOfferState(offerPackage.id);

            offerState.updateParams(offerPackage);

            validList.Add(offerPackage.id);
        }

        UserData.Stats.OfferStateList.RemoveAll(i => !validList.Contains(i.offerId));
    }

    /// <summary>
    /// The private starters only check the online flag again before queuing; the public triggers do
    /// the remaining checks and duplicate filtering.
    /// </summary>
    static void _checkStateAndStartDailyRewardsRequest()
    {
        if (RemoteWebService.IsOnline)
        {
            Debug.Log("_checkStateAndStartDailyRewardsRequest");
            DailyOfferRequestLogicTask task = new DailyOfferRequestLogicTask();
            GameCore.Session.TaskManager.addTask(task);
        }
    }

    static void _checkStateAndStartEtherWindRequestTask()
    {
        if (RemoteWebService.IsOnline)
        {
            Debug.Log("_checkStateAndStartEtherWindRequestTask");
            OfferRequestEtherWindLogicTask task = new OfferRequestEtherWindLogicTask();
            GameCore.Session.TaskManager.addTask(task);
        }
    }

    static void _checkAndStartCrystalsRequestTask()
    {
        if (RemoteWebService.IsOnline)
        {
            Debug.Log("_checkAndStartCrystalsRequestTask");
            OfferRequestCrystalsLogicTask task = new OfferRequestCrystalsLogicTask();
            GameCore.Session.TaskManager.addTask(task);
        }
    }

    static void _checkStateAndStartNormalRequestTask(OfferSlots slotType)
    {
        if (RemoteWebService.IsOnline) 
        {
            Debug.Log("_checkStateAndStartNormalRequestTask");
            OfferRequestNormalLogicTask task = new OfferRequestNormalLogicTask(slotType);
            // The flag is set only when the offer window closes, so triggerTutorialCompletedSlot
            // keeps firing until such a window has been closed.
            task.onCloseOfferWindow = () =>
            {
                if (slotType == OfferSlots.Tutorial_Completed)
                {
                    UserData.Stats.offerTutorialWasShown = true;
                }
            };
            GameCore.Session.TaskManager.addTask(task);
        }
    }

    /// <summary>
    /// The boss slots (predicted, lose, win) share the same gates: online, a valid session,
    /// AppleApproveOfferLogic off, and a last mission whose boss exists and is not disabled.
    /// </summary>
    public static void triggerBossFightPredictedSlot()
    {
        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
           )
            return;

        if (GameCore.Session.clientConfig.AppleApproveOfferLogic)
            return;
        if (UserData.LastMission == null)
            return;
        BossData curBoss = BossData.Get(UserData.LastMission.bossId);
        if(curBoss == null)
            return;
        if (curBoss.BossDisabled)
            return;

        _checkStateAndStartNormalRequestTask(OfferSlots.Boss_Fight_Predicted);
    }

    /// <summary>
    /// Requires a finished tutorial, which also gates triggerTutorialCompletedSlot, since that
    /// trigger comes through here.
    /// </summary>
    public static void triggerNormalSlot(OfferSlots slot)
    {
        Debug.Log(string.Format("[Offers] slot:{0} triggered", slot));

        if (!UserData.Stats.TutorialCompleted)
            return;

        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
            )
            return;

        _checkStateAndStartNormalRequestTask(slot);
    }

    public static void triggerDailyRewardOfferSlot()
    {
        Debug.Log("Daily reward triggered");

        if (!UserData.Stats.TutorialCompleted)
            return;

        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
            )
            return;

        // Skips when the task manager already holds a daily offer request task, so repeated
        // triggers don't stack requests.
        if (GameCore.Session.TaskManager.hasTaskOfType<DailyOfferRequestLogicTask>(false))
            return;

        _checkStateAndStartDailyRewardsRequest();
    }

    /// <summary>
    /// Fires at most once per session id unless ignoreAdditionalCondition is set. The first call in
    /// a session records the id and queues the task; a second call in the same session hits the
    /// else and returns. A call with the flag set queues without recording the id, so the next
    /// normal call in that session still fires.
    /// </summary>
    public static void triggerPerMissionSessionOffer(int missionId, bool ignoreAdditionalCondition = false)
    {
        Debug.Log("Per mission session triggered");
        if (GameCore.Session.TaskManager.hasTaskOfType<PerMissionSessionOfferLogicTask>(false))
            return;

        if(RemoteWebService.IsOnline)
        {
            Debug.Log("_checkPerMissionSessionOfferRequest");
            if(!GameCore.Session.IsValid)
                return;

            if(!ignoreAdditionalCondition)
                if (LastSessionId == null || !LastSessionId.Equals(GameCore.Session.sessionData.IdString))
                    LastSessionId = GameCore.Session.sessionData.IdString;
                else 
                    return;
            
            PerMissionSessionOfferLogicTask task = new PerMissionSessionOfferLogicTask(missionId);
            GameCore.Session.TaskManager.addTask(task);
        }
    }

    /// <summary>
    /// Gates are a finished tutorial, online, a valid session, and no ether-wind request task
    /// already held by the task manager; the crystals slot below works the same way.
    /// </summary>
    public static void triggerEtherWindOfferSlot()
    {
        Debug.Log("Ether wind triggered");

        if (!UserData.Stats.TutorialCompleted)
            return;

        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
            )
            return;

        if(GameCore.Session.TaskManager.hasTaskOfType<OfferRequestEtherWindLogicTask>(false))
            return;

        _checkStateAndStartEtherWindRequestTask();
    }

    public static void triggerCrystalsOfferSlot()
    {
        Debug.Log("Crystals offer slot");

        if (!UserData.Stats.TutorialCompleted)
            return;

        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
            )
            return;

        if(GameCore.Session.TaskManager.hasTaskOfType<OfferRequestCrystalsLogicTask>(false))
            return;

        _checkAndStartCrystalsRequestTask();
    }

    public static void triggerBossFightLoseSlot()
    {
        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
            )
            return;
        if (GameCore.Session.clientConfig.AppleApproveOfferLogic)
            return;
        if (UserData.LastMission == null)
            return;
        BossData curBoss = BossData.Get(UserData.LastMission.bossId);
        if(curBoss == null)
            return;
        if (curBoss.BossDisabled)
            return;

        _checkStateAndStartNormalRequestTask(OfferSlots.Boss_Fight_Lose);
    }

    /// <summary>
    /// Runs only while the tutorial offer flag is unset; the close callback in
    /// _checkStateAndStartNormalRequestTask sets it.
    /// </summary>
    public static void triggerTutorialCompletedSlot()
    {
        if (!UserData.Stats.offerTutorialWasShown)
        {
            triggerNormalSlot(OfferSlots.Tutorial_Completed);
        }
    }

    /// <summary>
    /// Skips when the entry-game offer was already shown. The android billing flag only decides
    /// whether to log; the task is queued either way.
    /// </summary>
    public static void triggerEnterGameSlot()
    {
        if (!UserData.Stats.TutorialCompleted)
            return;

        if (GameCore.EntryGameWasShowed)
            return;

        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
            )
            return;

        if (GameCore.androidBillingInited)
            Debug.Log("[Offers] Enter game offer triggered");

        OfferEnterGameLogicTask task = new OfferEnterGameLogicTask();
        GameCore.Session.TaskManager.addTask(task);
    }

    /// <summary>
    /// Waits until the start time of the Facebook reward timer. It also needs the player's highest
    /// unlocked main mission to reach the configured minimum in mission order, and a -1 from either
    /// order lookup aborts. For example, with a minimum order of 5, a player at order 4 gets
    /// nothing and one at 5 gets the window task.
    /// </summary>
    public static void triggerFBConnectReward()
    {
        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
            )
            return;

        int unixTimeNow = TimeManager.getUnixTime();
        int unixTimeStartFBReward = TimersStorage.Instance.GetTimer(TimersStorage.Timer.FACEBOOK_REWARD);

        if (unixTimeNow < unixTimeStartFBReward)
            return;

        int userOrderMissionId = GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId);
        int minUnlockedMission = GameMission.GetOrder(GameCore.Session.clientConfig.MinMissionFacebookConnect);

        if (userOrderMissionId == -1 || minUnlockedMission == -1)
            return;

        if (userOrderMissionId < minUnlockedMission)
            return;

        ShowFacebookOfferWindowTask task = new ShowFacebookOfferWindowTask();
        GameCore.Session.TaskManager.addTask(task);
    }

    public static void triggerBossFightWinSlot()
    {
        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
            )
            return;

        if (GameCore.Session.clientConfig.AppleApproveOfferLogic)
            return;
        if (UserData.LastMission == null)
            return;
        BossData curBoss = BossData.Get(UserData.LastMission.bossId);
        if(curBoss == null)
            return;
        if (curBoss.BossDisabled)
            return;

        _checkStateAndStartNormalRequestTask(OfferSlots.Boss_Fight_Win);
    }

    /// <summary>
    /// Needs a current mission and an unfinished main quest, besides the usual online, session and
    /// config gates.
    /// </summary>
    public static void triggerFusionPredictionSlot()
    {
        if (!RemoteWebService.IsOnline
            || !GameCore.Session.IsValid
           )
            return;

        if (GameCore.Session.clientConfig.AppleApproveOfferLogic)
            return;
        if (UserData.CurrentMission == null)
            return;

        if (UserData.IsMainQuestComplete)
            return;

        _checkStateAndStartNormalRequestTask(OfferSlots.Fusion_Prediction);
    }

    /// <summary>
    /// Goes through getOfferState, so buying an offer that has no saved state creates one with
    /// purchasedCount 1.
    /// </summary>
    public static void incrPurchasedCount(int offerId)
    {
        OfferState offerState = getOfferState(offerId);

        offerState.purchasedCount += 1;
    }

    /// <summary>
    /// Lowers cooldownValue by one on every saved state of this slot whose mission range holds the
    /// player's current progress; all other states keep theirs. A cooldown of 0 becomes -1, since
    /// no lower bound is applied here.
    /// </summary>
    public static void decrCooldown(OfferSlots slotType)
    {
        System.Func<OfferState, bool> filterPredicat = delegate(OfferState s) {
            if(s.slotType != slotType)
                return false;

            if( !checkMissionRangeCondition(s.minMissionId, s.maxMissionId) )
                return false;

            return true;
        };

        UserData.Stats.OfferStateList.Where(filterPredicat).ToList().ForEach((s) => s.cooldownValue -= 1);
    }

    #region RATE_US
    /// <summary>
    /// The trigger checks online and session; the starter repeats those checks and adds the
    /// finished-tutorial condition.
    /// </summary>
    public static void triggerRateUsSlot()
    {
        if (!RemoteWebService.IsOnline || !GameCore.Session.IsValid)
            return;
        
        _checkStateAndStartRateUsRequestTask();
    }

    static void _checkStateAndStartRateUsRequestTask()
    {
        if (RemoteWebService.IsOnline && GameCore.Session.IsValid && UserData.Stats.TutorialCompleted)
        {
            Debug.LogError("_checkStateAndStartNormalRequestTask");
            OfferRateUsRequestLogicTask task = new OfferRateUsRequestLogicTask();
            GameCore.Session.TaskManager.addTask(task);
        }
    }
    #endregion
    /// <summary>
    /// Derives progress from the last mission and fails unless that mission belongs to a normal
    /// episode. The episode index comes from that mission. The mission index comes from the nearest
    /// main mission found by walking back through the episode. Both outputs stay 0 on failure.
    /// </summary>
    private static bool _tryGetCurrMissionAndEpisode(out int currMissionIndex, out int currEpisodeIndex)
    {
        GameMission curMission = UserData.LastMission;
        currMissionIndex = 0;
        currEpisodeIndex = 0;

        if (curMission == null)
            return false;
        if (curMission.episode == null)
            return false;
        if (curMission.episode.type != GameEpisode.Type.Normal)
            return false;

        currEpisodeIndex = curMission.episodeIndex;

        while (curMission != null && !curMission.isMainMission)
        {
            curMission = curMission.previousMissionInEpisode;
        }

        if (curMission == null)
            return false;

        currMissionIndex = curMission.mainMissionIndex;

        return true;
    }

    /// <summary>
    /// Compares episode index first and then main-mission index: true when current progress is at
    /// or past the given mission. With a minimum at episode 2 mission 3, episode 2 mission 5
    /// passes, any mission in episode 1 fails, and episode 3 mission 0 passes. An unknown mission
    /// id fails.
    /// </summary>
    private static bool _checkMissionMoreEq(int minMissionId, int currMissionIndex, int currEpisodeIndex)
    {
            GameMission minMision = GameMission.Get(minMissionId);
            if (minMision == null)
            {
                Debug.Log("minMision == " + minMissionId);
                return false;
            }
            int minEpisodeIndex = minMision.episodeIndex;
            int minMissionIndex = minMision.mainMissionIndex;

            if (minEpisodeIndex > currEpisodeIndex)
            {
                Debug.Log("minEpisodeIndex " + minEpisodeIndex + " > currEpisodeIndex " + currEpisodeIndex);
                return false;
            }
            if (minEpisodeIndex == currEpisodeIndex
                && minMissionIndex > currMissionIndex)
            {
                Debug.Log("minEpisodeIndex == currEpisodeIndex && minMissionIndex > currMissionIndex");
                return false;
            }
            return true;
    }

    /// <summary>
    /// Mirror of _checkMissionMoreEq: true when current progress is at or before the given mission.
    /// An unknown id fails.
    /// </summary>
    private static bool _checkMissionLessEq(int maxMissionId, int currMissionIndex, int currEpisodeIndex)
    {
            GameMission maxMision = GameMission.Get(maxMissionId);
            if (maxMision == null)
            {
                Debug.Log("maxMision == null");
                return false;
            }

            int maxEpisodeIndex = maxMision.episodeIndex;
            int maxMissionIndex = maxMision.mainMissionIndex;

            if (maxEpisodeIndex < currEpisodeIndex)
                return false;

            if (maxEpisodeIndex == currEpisodeIndex
                && maxMissionIndex < currMissionIndex)
                return false;

            return true;
    }

    /// <summary>
    /// Both bounds are inclusive; the upper check is skipped once the lower one fails.
    /// </summary>
    public static bool checkMissionRangeCondition(int minMissionId, int maxMissionId)
    {
        int currEpisodeIndex;
        int currMissionIndex;

        if (!_tryGetCurrMissionAndEpisode(out currMissionIndex, out currEpisodeIndex))
        {
            Debug.Log("_tryGetCurrMissionAndEpisode failed");
            return false;
        }


        bool result = _checkMissionMoreEq(minMissionId, currMissionIndex, currEpisodeIndex);
        result = result && _checkMissionLessEq(maxMissionId, currMissionIndex, currEpisodeIndex);

        return result;
    }

    /// <summary>
    /// Checks the lower bound only, with the same failure rules as the range check.
    /// </summary>
    public static bool checkMissionMoreEq(int minMissionId)
    {
        int currEpisodeIndex;
        int currMissionIndex;

        if (!_tryGetCurrMissionAndEpisode(out currMissionIndex, out currEpisodeIndex))
        {
            Debug.Log("_tryGetCurrMissionAndEpisode failed");
            return false;
        }

        bool result = _checkMissionMoreEq(minMissionId, currMissionIndex, currEpisodeIndex);

        return result;
    }
}
}
