/// <summary>
/// Row data pairing one invite reward with the shared rewards-bundle server response.
/// </summary>
public class InviteRewardData : ScrollableItemData
{
    public SharedTypes.FBInvitesReward reward { get; set; }
    public Logic.FBRewardsBundleRequestLogicTask serverResponse { get; set; }
}
