namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// What the client already answered, offered to BTCPay so it is not asked a second time.
/// </summary>
/// <remarks>
/// The checkout may ask the shopper for a language, a name, an email address, a phone number and
/// a country. Whatever HostPanel already holds against the client is normalized here so that it
/// can fill the form before anyone sees it.
/// </remarks>
internal static class BtcPayPayerDetails
{
    // ISO 639-1 is two letters; an IETF tag may carry more, but it is also less likely to be what
    // a locale setting holds, and a malformed value is worse than an unfilled form field.
    private const int LanguageLength = 2;

    /// <summary>
    /// Normalizes a language to the lower-case, two-letter form BTCPay lists.
    /// </summary>
    /// <param name="language">The candidate language.</param>
    /// <returns>The lower-cased language when it is exactly two ASCII letters; otherwise <c>null</c>.</returns>
    public static string? Language(string? language)
    {
        // "en-US" has five characters and yields null, which leaves the field unfilled, while "EN"
        // yields "en". Letters outside ASCII fail.
        if (language is not { Length: LanguageLength } || !language.All(char.IsAsciiLetter))
        {
            return null;
        }

        // Invariant casing keeps the result independent of the server's culture.
        return language.ToLowerInvariant();
    }

    // 254 is the longest address that can be delivered, so anything longer is not one.
    private const int MaxEmailLength = 254;

    // The one separator an address must hold.
    private const char AtSign = '@';

    /// <summary>
    /// Normalizes an email address, or drops one that cannot be one.
    /// </summary>
    /// <param name="email">The candidate email address.</param>
    /// <returns>The trimmed address when it is shaped like one; otherwise <c>null</c>.</returns>
    public static string? Email(string? email)
    {
        string? trimmed = email?.Trim();
        // Length is measured after trimming. Whitespace inside the address, or a control character
        // anywhere, rejects it.
        if (string.IsNullOrEmpty(trimmed) || trimmed.Length > MaxEmailLength
            || trimmed.Any(static c => char.IsWhiteSpace(c) || char.IsControl(c)))
        {
            return null;
        }

        // local@domain with exactly one separator and something on either side of it. The local
        // part may be any run of characters a mailbox can hold, so the shape is pinned by the @.
        int at = trimmed.IndexOf(AtSign);
        // at <= 0 covers a missing @ (-1) and an empty local part, the second test refuses a
        // second @, and the third refuses an empty domain. "a@b" passes, but "a@b@c" and "a@" do
        // not.
        if (at <= 0 || at != trimmed.LastIndexOf(AtSign) || at >= trimmed.Length - 1)
        {
            return null;
        }

        return trimmed;
    }

    // Keeps a pasted value from asking BTCPay's form to render something enormous.
    private const int MaxNameLength = 100;

    /// <summary>
    /// Normalizes a name for pre-filling, dropping one that carries no text at all.
    /// </summary>
    /// <param name="name">The candidate name, which may be <c>null</c>.</param>
    /// <returns>The trimmed name truncated to <c>100</c> characters; <c>null</c> when the name is <c>null</c> or blank after trimming.</returns>
    public static string? Name(string? name)
    {
        if (name is null)
        {
            return null;
        }

        // Control characters, line breaks among them, have no place in a name shown on a form,
        // so they are dropped before trimming.
        string visible = string.Concat(name.Where(static c => !char.IsControl(c))).Trim();
        // The blank test runs after control characters are removed, so a name made only of line
        // breaks yields null.
        return visible.Length == 0 ? null : BtcPayText.Truncate(visible, MaxNameLength);
    }

    // E.164 is at most 15 digits and may open with '+'. 32 also leaves room for the spaces and
    // hyphens people write between country code, area code and line.
    private const int MaxPhoneLength = 32;

    // A leading plus sign, as in international numbers, is allowed.
    private const char PlusSign = '+';

    /// <summary>
    /// Only spaces and hyphens are allowed, so parentheses or dots make the number fail.
    /// </summary>
    private const string PhoneSeparators = " -";

    /// <summary>
    /// Normalizes a phone number for pre-filling, dropping one that is not a phone number.
    /// </summary>
    /// <param name="phone">The candidate phone number.</param>
    /// <returns>The trimmed number (leading <c>+</c> kept) when it is digits and spaces or hyphens only, within length; otherwise <c>null</c>.</returns>
    public static string? Phone(string? phone)
    {
        string? trimmed = phone?.Trim();
        // The limit counts the plus sign and the separators as well as the digits.
        if (string.IsNullOrEmpty(trimmed) || trimmed.Length > MaxPhoneLength)
        {
            return null;
        }

        // trimmed is non-empty here, so index 0 exists. Only one leading plus is stripped, and a
        // plus anywhere else fails. "+" alone leaves no digit and yields null, while "+1 555-0100"
        // comes back as typed.
        string digits = trimmed[0] == PlusSign ? trimmed[1..] : trimmed;
        if (!digits.All(c => char.IsAsciiDigit(c) || PhoneSeparators.Contains(c))
            || !digits.Any(char.IsAsciiDigit))
        {
            return null;
        }

        return trimmed;
    }

    /// <summary>
    /// Normalizes a country to the upper-case, two-letter form BTCPay lists.
    /// </summary>
    /// <param name="country">The candidate country code.</param>
    /// <returns>The upper-cased code when it is exactly two ASCII letters; otherwise <c>null</c>.</returns>
    public static string? Country(string? country)
    {
        // "us" yields "US", while "USA" and "U1" yield null.
        if (country is not { Length: CountryLength } || !country.All(char.IsAsciiLetter))
        {
            return null;
        }

        return country.ToUpperInvariant();
    }

    // An ISO 3166-1 alpha-2 code is exactly two letters.
    private const int CountryLength = 2;
}
