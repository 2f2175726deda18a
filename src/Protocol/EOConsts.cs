/*
 * Holds sentinel IDs: -1 for clients, and uint.MaxValue (4294967295) for heroes and battles, whose
 * IDs are unsigned.
 */
namespace Protocol
{
    public struct EOConsts
    {
        public const int INVALID_CLIENT_ID = -1;
        public const uint INVALID_HERO_ID = uint.MaxValue;
        public const uint INVALID_BATTLE_ID = uint.MaxValue;
    }
}
