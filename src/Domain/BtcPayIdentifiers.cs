using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// The shape of the identifiers BTCPay hands back: ids, statuses and payment method names.
/// </summary>
/// <remarks>
/// They are never user text — BTCPay mints them — so the only thing that can be checked about one
/// is its shape.
/// </remarks>
internal static class BtcPayIdentifiers
{
    // Generous for any id, status or payment method name.
    public const int MaxLength = 100;

    /// <summary>
    /// Checks that a value has the shape of a BTCPay identifier.
    /// </summary>
    /// <param name="id">The candidate identifier.</param>
    /// <returns><c>true</c> when the value is non-empty, within <see cref="MaxLength"/>, and consists only of letters, digits, hyphens and underscores; otherwise <c>false</c>.</returns>
    public static bool IsWellFormed([NotNullWhen(true)] string? id)
    {
        // Upper-case and lower-case letters and ASCII digits pass, and anything non-ASCII fails.
        // Null fails the pattern, which is what lets NotNullWhen(true) hold.
        return id is { Length: > 0 and <= MaxLength }
               && id.All(static c => char.IsAsciiLetterOrDigit(c) || BtcPayCharacters.IsHyphenOrUnderscore(c));
    }
}
