using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// BTCPay's status words, read into the enums.
/// </summary>
internal static class BtcPayStatusWords
{
    /// <summary>Reads <c>New</c>, <c>Processing</c>, <c>Expired</c>, <c>Invalid</c> or <c>Settled</c>; anything else is Unknown.</summary>
    public static BtcPayInvoiceStatus ReadInvoiceStatus(string? word) => Read(word, BtcPayInvoiceStatus.Unknown);

    /// <summary>Reads <c>None</c>, <c>PaidLate</c>, <c>PaidPartial</c>, <c>Marked</c>, <c>Invalid</c> or <c>PaidOver</c>; anything else is Unknown.</summary>
    public static BtcPayAdditionalStatus ReadAdditionalStatus(string? word) => Read(word, BtcPayAdditionalStatus.Unknown);

    private static T Read<T>(string? word, T unknown)
        where T : struct, Enum
    {
        // Matched exactly against the names, so numeric text such as "6", which Enum.Parse would
        // take, and a word in other casing both read as unknown.
        return Enum.GetValues<T>().Cast<T?>()
                   .FirstOrDefault(value => string.Equals(value.ToString(), word, StringComparison.Ordinal))
               ?? unknown;
    }
}
