using Logic;
using System.Collections.Generic;

namespace Ether.Events
{
    /// <summary>
    /// Invites went to the friends with these social network ids.
    /// </summary>
    public class FriendsInvitesSend : EventObjectBase
    {
        public List<string> ids;

        public FriendsInvitesSend(List<string> ids)
        {
            this.ids = ids;
        }
    }
}
