/*
 * Advances one State per handleTask call and returns true where it stops: at Invalid, after Show,
 * or when the base class handles the call. Request adds the shared remote-data task to
 * dependencies, and Check reads its result. LoadImage sets isExecuting until the image callback
 * moves on to Show. removeTask always stops the spinner and sets FacebookPostponedReward unless
 * Show was reached; on a timeout it also sets Invalid and shows the slow-connection message.
 */
using EtherGUI;
using SharedTypes;

namespace Logic
{
  /// <summary>
  /// Hands out the reward for connecting Facebook: takes it from the remote data, loads its
  /// picture, grants its goods and queues FacebookRewardWindow with it, at this task's order. A
  /// spinner runs meanwhile. A reward not received, or not in TASK_TIMEOUT seconds, stays
  /// postponed, to be handed out on a later lobby load.
  /// </summary>
  public class RequestFBRewardTask : LogicTask
  {
    public enum State
    {
      Start,
      Request,
      Check,
      LoadImage,
      Show,
      Completed,
      Invalid
    }

    /// <summary>
    /// Public and static, and read by timeout on each call, so changing it affects every such task,
    /// running ones included.
    /// </summary>
    public static int TASK_TIMEOUT = 10;

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(RequestFBRewardTask));

    private RequestRemoteDataTask _remoteDataRequest;

    public State state { get; private set; }
    public FBInvitesReward reward { get; private set; }

    public override bool isExecuting { get; set; }
    public override bool hasTimeout { get { return true; } }
    public override int timeout { get { return TASK_TIMEOUT; } }

    public RequestFBRewardTask()
    {
      state = State.Start;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;
      switch (state)
      {
        case State.Start:
          LogicTasksWrap.queueSpinnerWindowTask(this);
          state = State.Request;
          return false;

        case State.Request:
          // Takes the cached request if there is one, so the remote data may already be fetched.
          _remoteDataRequest = RequestRemoteDataTask.getCachedRequestOrCreate();
          dependencies.Add(_remoteDataRequest);
          state = State.Check;
          return false;

        case State.Check:
          var remoteData = _remoteDataRequest.remoteData;
          // Any missing link, from the remote data down to connectReward, logs an error and ends
          // the task as Invalid.
          if (remoteData == null || remoteData.fbRewards == null || remoteData.fbRewards.connectReward == null)
          {
            _log.Error("Facebook connect reward not received");
            state = State.Invalid;
            return true;
          }
          reward = remoteData.fbRewards.connectReward;
          state = State.LoadImage;
          return false;

        case State.LoadImage:
          isExecuting = true;
          ImagesCache.Instance.LoadImagesToCache(new System.Collections.Generic.List<string> { reward.imageLinkId }, loaded =>
          {
            // A callback that arrives after the timeout leaves the state alone, so a timed-out
            // task is never moved on to Show.
            if (timedOut) return;
            state = State.Show;
            isExecuting = false;
          });
          return false;

        case State.Show:
          // Cleared before the reward is granted; removeTask then sees Completed and leaves it
          // cleared.
          UserData.Stats.UserAchievmentsStorage.FacebookPostponedReward = false;
          GameCore.Session.TaskManager.addTask(new FBRewardAcceptLogicTask(reward));
          var window = EoUIRoot.get<FacebookRewardWindow>();
          window.reward = reward;
          GameCore.Session.TaskManager.addTask(new ShowWindowTask(window), order);
          state = State.Completed;
          return true;

        default:
          return true;
      }
    }

    public override void removeTask()
    {
      base.removeTask();
      LogicTasksWrap.stopSpinnerWindowTask(this);
      if (state == State.Completed) return;
      UserData.Stats.UserAchievmentsStorage.FacebookPostponedReward = true;
      if (timedOut)
      {
        state = State.Invalid;
        LogicTasksWrap.showSlowConnectionMsg();
      }
    }

    public override string getDebug()
    {
      return base.getDebug() + ", state: " + state;
    }
  }
}
