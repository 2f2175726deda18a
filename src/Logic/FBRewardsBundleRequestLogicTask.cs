/*
 * Loads Facebook invite rewards and grants them. The request task moves Start, Request, Check,
 * LoadImages, Completed, one step per handleTask call, and Invalid ends it without the callback.
 * The accept task takes a finished request task, whose successfulInvitesCount decides whether a
 * reward is reachable, and checks the accepted ids before granting. Reward ids are recorded only
 * when the purchase succeeds, so a failed purchase leaves the reward unaccepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EtherGUI;
using SharedTypes;

namespace Logic
{
  /// <summary>
  /// Fetches the Facebook invite rewards (from the remote data) and the player's count of
  /// successful invites, preloads the rewards' images, then hands itself to onSuccess. A spinner
  /// runs meanwhile; bad data or TASK_TIMEOUT seconds end it without onSuccess.
  /// </summary>
  public class FBRewardsBundleRequestLogicTask : LogicTask
  {
    /// <summary>
    /// The timeout property reads this on each access, so a change also applies to tasks already
    /// queued.
    /// </summary>
    public static int TASK_TIMEOUT = 10;

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FBRewardsBundleRequestLogicTask), false);

    public enum State
    {
      Start,
      Request,
      Check,
      LoadImages,
      Completed,
      Invalid
    }

    private readonly Action<FBRewardsBundleRequestLogicTask> _onSuccess;
    private RequestRemoteDataTask _remoteDataRequest;
    private SocialRequestSuccessfulInvitesTask _invitesRequest;

    public State state { get; private set; }
    public FBRewards rewardBundle { get; private set; }
    public int successfulInvitesCount { get; private set; }

    public override bool isExecuting { get; set; }
    public override bool hasTimeout { get { return true; } }
    public override int timeout { get { return TASK_TIMEOUT; } }

    public FBRewardsBundleRequestLogicTask(Action<FBRewardsBundleRequestLogicTask> onSuccess)
    {
      _onSuccess = onSuccess;
      state = State.Start;
    }

    /// <summary>
    /// Clearing isExecuting lets the next handleTask fall to the default case and end the task
    /// without calling onSuccess.
    /// </summary>
    private void _setTaskAsInvalid(string why)
    {
      _log.Error(why);
      state = State.Invalid;
      isExecuting = false;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;
      switch (state)
      {
        case State.Start:
          // The spinner is tied to this task and stopped in removeTask, however the task ends.
          LogicTasksWrap.queueSpinnerWindowTask(this);
          state = State.Request;
          return false;

        case State.Request:
          _remoteDataRequest = RequestRemoteDataTask.getCachedRequestOrCreate();
          _invitesRequest = SocialRequestSuccessfulInvitesTask.getCachedRequestOrCreate();
          // Check reads both requests' results on a later call.
          dependencies.Add(_remoteDataRequest);
          dependencies.Add(_invitesRequest);
          state = State.Check;
          return false;

        case State.Check:
          var remoteData = _remoteDataRequest.remoteData;
          // The first failing test wins: with no reward list and a failed invites request, only
          // "Facebook rewards not received" is logged.
          if (remoteData == null || remoteData.fbRewards == null || remoteData.fbRewards.invitesRewards == null)
            _setTaskAsInvalid("Facebook rewards not received");
          else if (remoteData.fbRewards.invitesRewards.Any(r => r == null))
            _setTaskAsInvalid("Facebook rewards received have an invalid reward");
          else if (_invitesRequest.state != SocialRequestSuccessfulInvitesTask.State.Success)
            _setTaskAsInvalid("Successful invites not received");
          else
          {
            rewardBundle = remoteData.fbRewards;
            successfulInvitesCount = _invitesRequest.successfulInvitesCount;
            state = State.LoadImages;
          }
          return false;

        case State.LoadImages:
          // Distinct loads an image shared by several rewards once. The success flag is ignored,
          // so a failed image load still completes the task.
          isExecuting = true;
          ImagesCache.Instance.LoadImagesToCache(
            rewardBundle.invitesRewards.Select(r => r.imageLinkId).Distinct().ToList(),
            success =>
            {
              // A callback arriving after the timeout leaves the state alone, so the Invalid set
              // in removeTask stands.
              if (timedOut) return;
              state = State.Completed;
              isExecuting = false;
            });
          return false;

        case State.Completed:
          if (_onSuccess != null) _onSuccess(this);
          return true;

        default:
          return true;
      }
    }

    public override void removeTask()
    {
      base.removeTask();
      LogicTasksWrap.stopSpinnerWindowTask(this);
      // A task that timed out after reaching Completed shows no slow-connection message.
      if (timedOut && state != State.Completed)
      {
        state = State.Invalid;
        LogicTasksWrap.showSlowConnectionMsg();
      }
    }
  }

  /// <summary>
  /// Takes a Facebook reward the player has earned, for invites or for connecting the account:
  /// its goods are granted as a purchase from the invite-reward source, and the reward is marked
  /// accepted.
  /// </summary>
  public class FBRewardAcceptLogicTask : PurchaseLogicBaseTask
  {
    public FBInvitesReward reward { get; private set; }

    public FBRewardAcceptLogicTask(FBInvitesReward reward, FBRewardsBundleRequestLogicTask bundleRequest)
      : base(reward.goodsId, 1)
    {
      this.reward = reward;
      // Only a reward the player's invites reach, and not yet taken, is granted.
      if (bundleRequest == null || bundleRequest.successfulInvitesCount < reward.count ||
          UserData.Stats.acceptedFbInviteRewards.Contains(reward.id))
      {
        state = State.Failure;
      }
    }

    /// <summary>
    /// The reward for connecting Facebook, earned without invites; granted once.
    /// </summary>
    public FBRewardAcceptLogicTask(FBInvitesReward connectReward)
      : base(connectReward.goodsId, 1)
    {
      reward = connectReward;
      if (UserData.Stats.acceptedFbInviteRewards.Contains(connectReward.id))
      {
        state = State.Failure;
      }
    }

    protected override PurchaseSource purchaseSource { get { return PurchaseSource.FB_INVITE_REWARD; } }

    /// <summary>
    /// Only Success records the reward id and refreshes the UI. An OS request failure queues its
    /// error message, and other states do nothing.
    /// </summary>
    protected override void onTaskCompleted()
    {
      switch (state)
      {
        case State.Success:
          UserData.Stats.acceptedFbInviteRewards.Add(reward.id);
          EoUIRoot.fireUpdateEvent();
          break;
        case State.OSRequestFailure:
          LogicTasksWrap.queueInfoMessageTask(errorMessage);
          break;
      }
    }
  }
}
