using System.Net;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// The BTCPay server address setting: what counts as one, and its one spelling.
/// </summary>
/// <remarks>
/// The API key travels to this address on every call, so it has to be a public host reached over
/// https, never this machine or a network behind it.
/// </remarks>
internal static class BtcPayServerUrls
{
    private const string Localhost = "localhost";
    private const char PrefixSeparator = '/';

    /// <summary>
    /// Loopback, private, link-local, shared, unique-local, multicast and unspecified ranges, which
    /// no public host is in.
    /// </summary>
    private static readonly BtcPayAddressRange[] NotPublic = new[]
    {
        "0.0.0.0/8", "127.0.0.0/8", "10.0.0.0/8", "172.16.0.0/12", "192.168.0.0/16",
        "169.254.0.0/16", "100.64.0.0/10", "224.0.0.0/4",
        "::/128", "::1/128", "fe80::/10", "fc00::/7", "ff00::/8",
    }.Select(Parse).ToArray();

    /// <summary>
    /// Checks a server address and spells it without a trailing slash, so appending
    /// <c>/api/v1/...</c> gives the request address.
    /// </summary>
    /// <param name="text">The configured address.</param>
    /// <param name="normalized">The address without a trailing slash; empty when it is refused.</param>
    /// <returns><c>true</c> only for an absolute https address of a public host, without user info, query or fragment.</returns>
    public static bool TryNormalize(string? text, out string normalized)
    {
        normalized = string.Empty;
        if (!Uri.TryCreate(text, UriKind.Absolute, out Uri? address)
            || address.Scheme != Uri.UriSchemeHttps
            || address.UserInfo.Length > 0
            || address.Query.Length > 0
            || address.Fragment.Length > 0
            || !IsPublicHost(address))
        {
            return false;
        }

        // A server under a path keeps it: https://host/btc/ gives https://host/btc.
        normalized = address.GetLeftPart(UriPartial.Path).TrimEnd(BtcPayCharacters.PathSeparator);
        return true;
    }

    private static bool IsPublicHost(Uri address)
    {
        if (address.HostNameType is not (UriHostNameType.IPv4 or UriHostNameType.IPv6))
        {
            return !string.Equals(address.Host, Localhost, StringComparison.OrdinalIgnoreCase);
        }

        // DnsSafeHost drops the brackets of an IPv6 literal. An IPv4-mapped IPv6 address is read as
        // the IPv4 address it carries.
        IPAddress ip = IPAddress.Parse(address.DnsSafeHost);
        if (ip.IsIPv4MappedToIPv6)
        {
            ip = ip.MapToIPv4();
        }

        return !NotPublic.Any(range => range.Contains(ip));
    }

    private static BtcPayAddressRange Parse(string cidr)
    {
        int separator = cidr.IndexOf(PrefixSeparator);
        return new BtcPayAddressRange(IPAddress.Parse(cidr[..separator]), int.Parse(cidr[(separator + 1)..]));
    }
}
