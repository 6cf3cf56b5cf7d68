using System.Net;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// An IPv4 or IPv6 network prefix, parsed from a CIDR string.
/// </summary>
/// <param name="Network">The network address. Its family (v4 or v6) fixes the width of the value.</param>
/// <param name="PrefixBits">The number of leading bits that must match the address.</param>
internal sealed record BtcPayAddressRange(IPAddress Network, int PrefixBits)
{
    private const int BitsPerByte = 8;

    // A mask that keeps every bit of a byte. Bits below the prefix are cleared instead.
    private const int FullByte = 0xFF;

    /// <summary>
    /// The network address. Its family (v4 or v6) fixes the width of the value.
    /// </summary>
    public IPAddress Network { get; init; } = Network;

    /// <summary>
    /// The number of leading bits that must match the address.
    /// </summary>
    public int PrefixBits { get; init; } = PrefixBits;

    /// <summary>
    /// Checks whether an address falls inside the prefix.
    /// </summary>
    /// <param name="address">The address to test.</param>
    /// <returns><c>true</c> when the address and <see cref="Network"/> share a family and their leading <see cref="PrefixBits"/> match; otherwise <c>false</c>.</returns>
    public bool Contains(IPAddress address)
    {
        // GetAddressBytes gives 4 bytes for IPv4 and 16 for IPv6, so comparing lengths below also
        // checks the family.
        byte[] ranged = Network.GetAddressBytes();
        byte[] candidate = address.GetAddressBytes();
        if (ranged.Length != candidate.Length)
        {
            // An address is never inside a range of the other family.
            return false;
        }

        // Example: PrefixBits 20 gives 2 whole bytes compared outright, then 4 bits of the third
        // byte. PrefixBits must lie between 0 and the address width in bits.
        int wholeBytes = PrefixBits / BitsPerByte;
        int remainingBits = PrefixBits % BitsPerByte;
        for (int index = 0; index < wholeBytes; index++)
        {
            if (ranged[index] != candidate[index])
            {
                return false;
            }
        }

        // Returning here keeps a full-width prefix, such as 32 for IPv4, from reading one byte
        // past the end.
        if (remainingBits == 0)
        {
            return true;
        }

        // For 4 remaining bits, 0xFF << 4 is 0xFF0, and & 0xFF trims it to 0xF0, which keeps the
        // top four bits.
        int mask = (FullByte << (BitsPerByte - remainingBits)) & FullByte;
        return (ranged[wholeBytes] & mask) == (candidate[wholeBytes] & mask);
    }
}
