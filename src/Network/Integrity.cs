using System;
using System.Security.Cryptography;

/// <summary>
/// Checks on what goes between the client and the server, and on values kept in memory. The local
/// hash signs the login challenge with the account key, the session hash signs request and reply
/// bodies with the session key (HMAC-SHA256 both). encode and decode keep a value in memory only
/// masked, so it cannot be found and changed there; the mask is a product by an odd number drawn
/// at start, so 0, the value of a field never set, stays 0.
/// </summary>
public static class Integrity
{
    public class Hash
    {
        public byte[] Key { get; set; }

        public byte[] calculateHash(byte[] data)
        {
            return calculateHash(data, data == null ? 0 : data.Length);
        }

        public byte[] calculateHash(byte[] data, int length)
        {
            using (var hmac = new HMACSHA256(Key ?? new byte[0]))
            {
                return hmac.ComputeHash(data ?? new byte[0], 0, length);
            }
        }
    }

    public static readonly Hash LocalHash = new Hash();
    public static readonly Hash SessionHash = new Hash();

    private static readonly uint s_mask = (uint)RandomNumberGenerator.GetInt32(int.MaxValue) | 1u;
    private static readonly uint s_unmask = _inverse(s_mask);

    /// <summary>
    /// The inverse of an odd number modulo 2^32, by Newton's steps (each doubles the right bits).
    /// </summary>
    private static uint _inverse(uint odd)
    {
        uint inverse = odd;
        for (int i = 0; i < 5; ++i)
            inverse = unchecked(inverse * (2u - odd * inverse));
        return inverse;
    }

    public static bool cmpHash(byte[] a, byte[] b)
    {
        return a != null && b != null && CryptographicOperations.FixedTimeEquals(a, b);
    }

    public static int encode(int value)
    {
        return unchecked((int)((uint)value * s_mask));
    }

    public static int decode(int value)
    {
        return unchecked((int)((uint)value * s_unmask));
    }
}
