/*
 * Invitation outcome, fixed at construction because both setters are private.
 */
namespace SharedTypes
{
	public class InviteResult
	{
		public InviteResult (bool accepted, uint friendId)
		{
			Accepted = accepted;
			FriendId = friendId;
		}

		public bool Accepted {get; private set; }

		public uint FriendId {get; private set; }
	}
}
