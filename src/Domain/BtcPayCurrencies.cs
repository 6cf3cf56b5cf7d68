namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// The fiat currencies accounts can be billed in.
/// </summary>
/// <remarks>
/// Each one is listed with its ISO 4217 alphabetic and numeric codes. The set is kept shut so a
/// misspelled or unsupported currency fails in this plugin rather than further down the line.
/// </remarks>
internal static class BtcPayCurrencies
{
    /// <summary>
    /// Each alpha code should appear only once, because FromAlpha takes the first match. Numeric
    /// codes keep their leading zeros, as in "036".
    /// </summary>
    private static readonly BtcPayCurrency[] Supported =
    [
        new("AED", "784"),
        new("AUD", "036"),
        new("BRL", "986"),
        new("CAD", "124"),
        new("CHF", "756"),
        new("CNY", "156"),
        new("CZK", "203"),
        new("DKK", "208"),
        new("EUR", "978"),
        new("GBP", "826"),
        new("HKD", "344"),
        new("ILS", "376"),
        new("INR", "356"),
        new("JPY", "392"),
        new("KRW", "410"),
        new("MXN", "484"),
        new("NOK", "578"),
        new("NZD", "554"),
        new("PLN", "985"),
        new("SEK", "752"),
        new("SGD", "702"),
        new("THB", "764"),
        new("TRY", "949"),
        new("UAH", "980"),
        new("USD", "840"),
        new("ZAR", "710"),
    ];

    /// <summary>
    /// Finds a currency by its alphabetic spelling, ignoring case.
    /// </summary>
    /// <param name="alpha">An ISO 4217 alphabetic code, in any case.</param>
    /// <returns>The matching currency, with its canonical upper-case spelling; <c>null</c> when the code is not one listed here.</returns>
    public static BtcPayCurrency? FromAlpha(string alpha)
    {
        // This returns the listed record, so "usd" yields Alpha "USD". A null or unlisted code
        // matches nothing and gives null.
        return Supported.FirstOrDefault(c =>
            string.Equals(c.Alpha, alpha, StringComparison.OrdinalIgnoreCase));
    }
}
