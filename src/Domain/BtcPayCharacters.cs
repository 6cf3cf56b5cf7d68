namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// The characters several BTCPay identifiers and codes are drawn from.
/// </summary>
/// <remarks>
/// A server URL, an invoice id, a payment method id and a status all carry the same two
/// separators. Naming the set in one place keeps the rules from drifting apart — and a fix to
/// one is a fix to all.
/// </remarks>
internal static class BtcPayCharacters
{
    /// <summary>
    /// The character a server URL puts between segments.
    /// </summary>
    public const char PathSeparator = '/';

    private const char Hyphen = '-';
    private const char Underscore = '_';

    /// <summary>
    /// Checks for a hyphen or an underscore.
    /// </summary>
    /// <param name="character">The character to test.</param>
    /// <returns><c>true</c> for <c>-</c> or <c>_</c>; otherwise <c>false</c>.</returns>
    public static bool IsHyphenOrUnderscore(char character)
    {
        // This is an exact match, so look-alike dashes such as an en dash do not count. Changing
        // this set changes payment method ids, error codes and identifiers alike.
        return character is Hyphen or Underscore;
    }
}
