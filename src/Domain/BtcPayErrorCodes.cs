using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// BTCPay error codes: what one looks like, and the one this plugin needs to recognize.
/// </summary>
/// <remarks>
/// A code is the part an operator should act on, and it is the part that stays put: the message
/// changes between BTCPay releases and translations, while codes are short dashed identifiers.
/// </remarks>
internal static class BtcPayErrorCodes
{
    /// <summary>
    /// The code BTCPay signals on a 404 for an invoice outside the key's store.
    /// </summary>
    public const string InvoiceNotFound = "invoice-not-found";

    // Real codes are short; a longer value is not a code and is not passed on as one.
    private const int MaxLength = 64;

    /// <summary>
    /// Accepts only the shape of a BTCPay error code. Anything else is not one.
    /// </summary>
    public static string? Normalize(string? code)
    {
        // Codes are not lower-cased: "invoice-not-found" passes, while "Invoice-Not-Found" yields
        // null. A value that passes comes back unchanged, and null, empty or anything over 64
        // characters yields null.
        return string.IsNullOrEmpty(code) || code.Length > MaxLength
               || !code.All(static c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || BtcPayCharacters.IsHyphenOrUnderscore(c))
            ? null
            : code;
    }
}
