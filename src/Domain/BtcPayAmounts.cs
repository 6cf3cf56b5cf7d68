namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

using System.Globalization;

/// <summary>
/// Conversions between a minor amount — hundredths for two decimal places — and the decimal text BTCPay
/// takes and gives. It is faithful decimal arithmetic, never floating point, because an amount is money.
/// </summary>
internal static class BtcPayAmounts
{
    /// <summary>The most decimal places a minor unit may have.</summary>
    public const int MaxExponent = 4;

    private const char DecimalPoint = '.';
    private const char Zero = '0';

    /// <summary>
    /// Renders a minor amount as the decimal text BTCPay accepts, with exactly exponent fraction digits, so
    /// 2195 at exponent two becomes 21.95 and 2000 becomes 20.00. The amount has to be positive: BTCPay never
    /// takes a zero or a negative payment.
    /// </summary>
    public static string ToText(long amountMinor, int exponent)
    {
        if (amountMinor <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(amountMinor), amountMinor, "An amount must be positive.");
        }

        CheckExponent(exponent);

        // Pad to at least exponent + 1 digits, so there is always an integer part even under one unit.
        var all = amountMinor.ToString(CultureInfo.InvariantCulture).PadLeft(exponent + 1, Zero);
        // Without this, the empty fraction would render 5 as "5.", a form ToMinor refuses.
        if (exponent == 0)
        {
            return all;
        }

        // For example, 5 at exponent two pads to 005, which splits into 0 and 05.
        var integer = all[..^exponent];
        var fraction = all[^exponent..];

        return integer + DecimalPoint + fraction;
    }

    /// <summary>
    /// Reads a decimal string back into a minor amount, or null when it is not a plain non-negative decimal
    /// — an exponent, a sign, a second point — or carries finer precision than the currency allows.
    /// </summary>
    public static long? ToMinor(string? text, int exponent)
    {
        // Checked before the text, so a bad exponent throws even for null input.
        CheckExponent(exponent);
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        var point = text.IndexOf(DecimalPoint);
        var integer = point < 0 ? text : text[..point];
        var fraction = point < 0 ? string.Empty : text[(point + 1)..];

        // A point needs digits on both sides, so .5 and 5. are both refused, as are signs and
        // exponents.
        if (integer.Length == 0 || !integer.All(char.IsAsciiDigit) || !fraction.All(char.IsAsciiDigit) ||
            (point >= 0 && fraction.Length == 0))
        {
            return null;
        }

        // 0.50 and 0.5 are the same amount, so trailing zeros in the fraction are not finer precision.
        fraction = fraction.TrimEnd(Zero);
        if (fraction.Length > exponent)
        {
            return null;
        }

        // Right-padding scales the fraction to whole minor units, so 21.5 at exponent two gives
        // 2150. A value too large for long fails TryParse and yields null rather than throwing.
        var digits = integer + fraction.PadRight(exponent, Zero);
        return long.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out var amount)
            ? amount
            : null;
    }

    private static void CheckExponent(int exponent)
    {
        if (exponent is < 0 or > MaxExponent)
        {
            throw new ArgumentOutOfRangeException(
                nameof(exponent),
                exponent,
                $"A minor unit has 0 to {MaxExponent} decimal digits.");
        }
    }
}
