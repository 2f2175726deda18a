namespace Logic
{
  /// <summary>
  /// Unlinks a social network from the player's account. Unless forced, it refuses to unlink the
  /// last network the account is signed in with, answering LogicError so the caller can ask the
  /// player first and then start it forced.
  /// </summary>
  public class RemoveSocialNetworkTask : SocialNetworkTask
  {
    public enum HandlingMode
    {
      ConfirmationRequired,
      ForceRemove
    }

    private static readonly string[] s_networks =
    {
      SharedTypes.SocialType.SOC_PREFIX_FACEBOOK,
      SharedTypes.SocialType.SOC_PREFIX_GAMECENTER,
      SharedTypes.SocialType.SOC_PREFIX_GOOGLE_PLAY
    };

    private readonly HandlingMode _handlingMode;

    public RemoveSocialNetworkTask(string SocialNetworkPrefix, HandlingMode handlingMode)
      : base(SocialNetworkPrefix)
    {
      _handlingMode = handlingMode;
    }

    private bool _isLastNetwork()
    {
      foreach (var network in s_networks)
      {
        if (network != sn_prefix && GameCore.Session.SocialManager.GetNetworkStatus(network) == Social.NetworkStatus.OK)
          return false;
      }
      return true;
    }

    public override bool handleTask()
    {
      if (base.handleTask()) return true;

      if (_handlingMode == HandlingMode.ConfirmationRequired && _isLastNetwork())
      {
        Response = SharedConsts.ServerResponseCodes.LogicError;
        onFailture();
        return false;
      }

      isExecuting = true;
      SocialServiceProxy.remoteInstance.RemoveSocialNetwork(sn_prefix, status =>
      {
        isExecuting = false;
        Response = status;
        if (_cancelled) return;
        if (status == SharedConsts.ServerResponseCodes.OK)
        {
          if (socialPlugin != null) socialPlugin.Logout();
          GameCore.Session.SocialManager.SetNetworkStatus(sn_prefix, Social.NetworkStatus.Disconnected);
          onSuccess();
        }
        else
        {
          onError(sn_prefix + "_default_error_key");
        }
      });
      return false;
    }
  }

  /// <summary>
  /// Signs in to a social network to link it, checking the account it belongs to.
  /// </summary>
  public class CheckNetworkTask : SocialNetworkLoginTask
  {
    public CheckNetworkTask(string SocialNetworkPrefix)
      : base(SocialNetworkPrefix, TaskType.Check)
    {
    }
  }
}
