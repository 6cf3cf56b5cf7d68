using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// The link BTCPay hands back for an invoice, judged by where it points.
/// </summary>
/// <remarks>
/// A link names a site. This one has to be the site this plugin was configured with, because the
/// page it leads an end user to asks them to send money — and a forged one could lead anywhere.
/// </remarks>
internal static class BtcPayCheckoutLinks
{
    /// <summary>
    /// Checks whether a link leads to an invoice on the configured BTCPay instance.
    /// </summary>
    /// <param name="link">The candidate link.</param>
    /// <param name="serverAddress">The BTCPay base URL.</param>
    /// <param name="invoiceId">The invoice that was just created.</param>
    /// <returns><c>true</c> when the link is HTTPS, names the same host and port, and carries the invoice id; otherwise <c>false</c>.</returns>
    /// <remarks>
    /// Host names are case-insensitive, so case may not decide the comparison.
    /// </remarks>
    public static bool Opens([NotNullWhen(true)] string? link, string serverAddress, string invoiceId)
    {
        if (!Uri.TryCreate(link, UriKind.Absolute, out Uri? absolute)
            || absolute.Scheme != Uri.UriSchemeHttps
            || absolute.UserInfo.Length > 0)
        {
            // userinfo is deprecated but still legal in an https URL, and it can make a link to
            // another host look like one to the configured server, so a link carrying it is refused.
            return false;
        }

        // This throws when serverAddress is not an absolute URI, and nothing here catches it, so
        // callers must pass an absolute one.
        var server = new Uri(serverAddress);
        // A server under "/btc/" yields "/btc", so the link must start with "/btc/" and
        // "/btcx/..." does not pass. A server at the root yields "", so any path passes.
        string servedFrom = server.AbsolutePath.TrimEnd(BtcPayCharacters.PathSeparator);
        // Port is the effective port, so an implicit 443 equals an explicit :443.
        return string.Equals(absolute.Host, server.Host, StringComparison.OrdinalIgnoreCase)
               && absolute.Port == server.Port
               && absolute.AbsolutePath.StartsWith(servedFrom + BtcPayCharacters.PathSeparator, StringComparison.Ordinal)
               && absolute.Segments.Any(segment => IsSegmentOf(segment, invoiceId));
    }

    /// <summary>
    /// Checks whether a single path segment is the invoice id.
    /// </summary>
    /// <remarks>
    /// The segment is percent-decoded before the comparison; <c>+</c> stays a plus sign rather than
    /// becoming a space. An id is ASCII letters and digits and <c>-</c>/<c>_</c>, none of which
    /// need percent-encoding.
    /// </remarks>
    private static bool IsSegmentOf(string segment, string invoiceId)
    {
        // Segments keep their trailing slash, hence the trim. The comparison is ordinal, so an id
        // that differs only in case does not match.
        return string.Equals(Uri.UnescapeDataString(segment.TrimEnd(BtcPayCharacters.PathSeparator)), invoiceId, StringComparison.Ordinal);
    }
}
