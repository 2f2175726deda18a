using System;

namespace Logic
{
  /// <summary>
  /// Shares a creature on Facebook and tells the caller how it went: Cancelled when Facebook is
  /// not logged in when the task runs (nothing was sent), else Shared or Failed by the answer.
  /// </summary>
  public class FacebookShareTask : LogicTask
  {
    public enum ResultType
    {
      Shared,
      Failed,
      Cancelled
    }

    private readonly UnitInstance _unit;
    private readonly Action<ResultType> _onResult;
    private ResultType? _result;
    private bool _sent;

    public override bool isExecuting { get; set; }

    public FacebookShareTask(UnitInstance unit, Action<ResultType> onResult)
    {
      _unit = unit;
      _onResult = onResult;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;

      if (!_sent)
      {
        _sent = true;
        var plugin = GameCore.Session.SocialManager.GetSocilaPluginByPrefix(SharedTypes.SocialType.SOC_PREFIX_FACEBOOK) as Social.FacebookSocialPlugin;
        if (plugin == null || GameCore.Session.SocialManager.GetNetworkStatus(SharedTypes.SocialType.SOC_PREFIX_FACEBOOK) != Social.NetworkStatus.OK)
        {
          _result = ResultType.Cancelled;
        }
        else
        {
          isExecuting = true;
          plugin.shareCreature(_unit, shared =>
          {
            _result = shared ? ResultType.Shared : ResultType.Failed;
            isExecuting = false;
          });
          return false;
        }
      }

      if (_onResult != null) _onResult(_result.Value);
      return true;
    }
  }
}
