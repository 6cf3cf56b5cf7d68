using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// Whether an invoice BTCPay already holds is still the one to hand out.
/// </summary>
/// <remarks>
/// Payment may be attempted more than once for the same HostPanel invoice. Handing back the
/// invoice that is already open, rather than opening one per attempt, keeps the customer from
/// being asked to pay twice.
/// </remarks>
internal static class BtcPayInvoiceReuse
{
    /// <summary>
    /// Checks whether an existing invoice is the one a new attempt should be handed.
    /// </summary>
    /// <param name="invoice">The invoice already held for this HostPanel invoice.</param>
    /// <param name="amountMinor">What the new attempt asks for, in the invoice currency's minor units.</param>
    /// <param name="currency">The currency cached with <paramref name="invoice"/>.</param>
    /// <returns><c>true</c> when the invoice is still unpaid and asks for the amount being asked now; otherwise <c>false</c>.</returns>
    /// <remarks>
    /// The amount is part of the test because it is what the customer is shown; an invoice for a
    /// different amount is not the one being asked for.
    /// </remarks>
    public static bool IsReusable(BtcPayInvoice invoice, long amountMinor, BtcPayCurrency currency)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        ArgumentNullException.ThrowIfNull(currency);
        // The && chain short-circuits, so an invoice that is not New is refused before its amount
        // is parsed. An empty additional status counts as none without being read. The id check
        // keeps a malformed id from being handed out. The currency comparison ignores case, so a
        // cached "usd" matches "USD".
        return BtcPayStatusWords.ReadInvoiceStatus(invoice.Status) == BtcPayInvoiceStatus.New
               && (string.IsNullOrEmpty(invoice.AdditionalStatus)
                   || BtcPayStatusWords.ReadAdditionalStatus(invoice.AdditionalStatus) == BtcPayAdditionalStatus.None)
               && BtcPayIdentifiers.IsWellFormed(invoice.Id)
               && string.Equals(invoice.Currency, currency.Alpha, StringComparison.OrdinalIgnoreCase)
               // An amount that cannot be read never matches, so a new invoice is opened instead.
               && invoice.AmountMinor(currency) == amountMinor;
    }
}
