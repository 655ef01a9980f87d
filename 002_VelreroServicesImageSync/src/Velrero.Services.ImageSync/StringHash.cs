/*
 * Hashes a string's UTF-8 bytes to a 32-bit FNV-1 value; each byte first multiplies the hash by
 * the prime, then is XORed in.
 */
using System.Text;

internal sealed class StringHash
{
    internal static uint ComputeStringHash(string s)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(s);

        const uint FNV_OFFSET_BASIS = 2166136261;
        const uint FNV_PRIME = 16777619;

        uint hash = FNV_OFFSET_BASIS;
        foreach (byte b in bytes)
        {
            hash *= FNV_PRIME;
            hash ^= b;
        }

        return hash;
    }
}
