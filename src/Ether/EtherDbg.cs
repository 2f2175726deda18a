namespace Ether
{
    /// <summary>
    /// Development checks. Each names the developer who owns it ("uidev", "devA"...), so a failed
    /// check in the log says whom to ask; a failed check is logged as an error and play goes on.
    /// </summary>
    public static class EtherDbg
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(EtherDbg));

        public static void Assert(string owner, bool condition)
        {
            _log.Assert(condition, "failed, owner " + owner);
        }
    }
}
