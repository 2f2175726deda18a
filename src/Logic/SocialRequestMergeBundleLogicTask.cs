using System;
using SharedTypes;

namespace Logic
{
  /// <summary>
  /// Joins the player with the account that a social network login found already tied to the
  /// network: asks the server for the merge bundle (the two accounts), asks the player to confirm
  /// the merge with that account (AccountMergeConfirmationWindow), then merges the two, keeping
  /// this player's progress when mineIsChosen is set and the other account's otherwise, and
  /// restarts the game on the merged account. onSuccess runs once the merge is done, onFail when
  /// the player declines or the server refuses either step.
  /// </summary>
  public class SocialRequestMergeBundleLogicTask : LogicTask
  {
    public enum State
    {
      RequestBundle,
      Confirm,
      Merge,
      Success,
      Failure
    }

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(SocialRequestMergeBundleLogicTask));

    private readonly SocialNetworkTask _loginTask;
    private readonly Action _onSuccess;
    private readonly Action _onFail;
    private readonly bool _mineIsChosen;

    public State state { get; private set; }

    /// <summary>The two accounts, as the server answered; null until then.</summary>
    public MergeBundle bundle { get; private set; }

    public override bool isExecuting { get; set; }

    public SocialRequestMergeBundleLogicTask(SocialNetworkTask loginTask, Action onSuccess, Action onFail, bool mineIsChosen)
    {
      _loginTask = loginTask;
      _onSuccess = onSuccess;
      _onFail = onFail;
      _mineIsChosen = mineIsChosen;
      state = State.RequestBundle;
    }

    private void _onAnswer(SharedConsts.ServerResponseCodes status, State next)
    {
      if (status != SharedConsts.ServerResponseCodes.OK)
      {
        _log.Error("Merge with the {0} account failed: {1}", _loginTask.sn_prefix, status);
        next = State.Failure;
      }
      state = next;
      isExecuting = false;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;
      switch (state)
      {
        case State.RequestBundle:
          isExecuting = true;
          SocialServiceProxy.remoteInstance.GetMergeBundle(_loginTask.sn_prefix, _loginTask.User.sn_uid, (answer, status) =>
          {
            bundle = answer;
            _onAnswer(answer == null ? SharedConsts.ServerResponseCodes.NoData : status, State.Confirm);
          });
          return false;

        case State.Confirm:
          isExecuting = true;
          AccountMergeConfirmationWindow window = EoUIRoot.get<AccountMergeConfirmationWindow>();
          window.messageKey = AccountMergeConfirmationWindow.MessageKey.Social_MergeAccount_ConfirmMessage;
          window.messagePar = bundle.other.name;
          window.onAction = () => _onAnswer(SharedConsts.ServerResponseCodes.OK, State.Merge);
          window.onCancelButton = () => _onAnswer(SharedConsts.ServerResponseCodes.OK, State.Failure);
          window.show(UIWindow.WindowMode.Animated);
          return false;

        case State.Merge:
          isExecuting = true;
          SocialServiceProxy.remoteInstance.Merge(GameCore.clientId, _loginTask.sn_prefix, _loginTask.User.sn_uid,
            _loginTask.User.name, _mineIsChosen, status =>
            {
              _onAnswer(status, State.Success);
              if (state != State.Success) return;
              if (_onSuccess != null) _onSuccess();
              // The restart clears the task manager, so it runs here, outside the manager's pass.
              GameCore.Instance.Restart(GameCore.RestartCause.ManualAccountMerge);
            });
          return false;

        case State.Success:
          return true;

        default:
          if (_onFail != null) _onFail();
          return true;
      }
    }

    public override string getDebug()
    {
      return base.getDebug() + ", network: " + _loginTask.sn_prefix + ", state: " + state;
    }
  }
}
