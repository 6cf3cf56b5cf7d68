// Stand-in for the host panel's plugin SDK, written from this plugin's calls; not the SDK itself.
using System.Globalization;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>
/// Amounts in minor units and as decimal text, at the currency's ISO 4217 exponent. Decimal
/// arithmetic only, never floating point.
/// </summary>
public static class PluginMoney
{
    private static readonly Dictionary<string, int> Exponents = new(StringComparer.Ordinal)
    {
        ["AED"] = 2, ["AUD"] = 2, ["BRL"] = 2, ["CAD"] = 2, ["CHF"] = 2, ["CNY"] = 2, ["CZK"] = 2,
        ["DKK"] = 2, ["EUR"] = 2, ["GBP"] = 2, ["HKD"] = 2, ["ILS"] = 2, ["INR"] = 2, ["JPY"] = 0,
        ["KRW"] = 0, ["MXN"] = 2, ["NOK"] = 2, ["NZD"] = 2, ["PLN"] = 2, ["SEK"] = 2, ["SGD"] = 2,
        ["THB"] = 2, ["TRY"] = 2, ["UAH"] = 2, ["USD"] = 2, ["ZAR"] = 2,
    };

    /// <summary>2195 USD gives "21.95", 2000 USD "20.00", 500 JPY "500".</summary>
    public static string ToDecimalText(long amountMinor, string currencyAlpha)
    {
        int exponent = Exponent(currencyAlpha);
        return (amountMinor / Scale(exponent)).ToString("F" + exponent, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// "21.95" USD gives 2195. Text that is not a plain decimal, or finer than the currency's minor
    /// unit, throws FormatException; an amount beyond long throws OverflowException.
    /// </summary>
    public static long ToMinorUnits(string amount, string currencyAlpha)
    {
        int exponent = Exponent(currencyAlpha);
        decimal scaled = decimal.Parse(
            amount,
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture) * Scale(exponent);
        if (scaled != decimal.Truncate(scaled))
        {
            throw new FormatException($"{amount} has more decimal places than {currencyAlpha} allows.");
        }

        return (long)scaled;
    }

    private static int Exponent(string currencyAlpha)
        => Exponents.TryGetValue(currencyAlpha, out int exponent)
            ? exponent
            : throw new FormatException($"{currencyAlpha} has no known minor unit.");

    private static decimal Scale(int exponent)
    {
        decimal scale = 1m;
        for (int digit = 0; digit < exponent; digit++)
        {
            scale *= 10m;
        }

        return scale;
    }
}
