using System;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Application;

/// <summary>
/// Reads a BTCPay <see cref="BtcPayInvoice" /> into the shop-owned
/// <see cref="GatewayPaymentStatus" /> — and, reporting beside it, the WAY the
/// answer was read (<see cref="BtcPayStatusConcern" />).
///
/// Only a <c>Settled</c> invoice can read as paid; <c>New</c>, <c>Processing</c>
/// and unknown statuses stay pending, and <c>Expired</c> and <c>Invalid</c> are
/// declined. A settled invoice that was paid over (<c>PaidOver</c>) or settled by
/// hand (<c>Marked</c>) is still paid, but carries a concern beside the state.
///
/// Which words lie where, and about what: see <see cref="Domain.Enums.BtcPayAdditionalStatus" />.
/// </summary>
internal static class BtcPayInvoiceStatusMapper
{
    private const char RawStatusSeparator = '/';

    /// <summary>
    /// The mapping itself: the payment status of <paramref name="invoice" /> and
    /// the concern its reading raises.
    /// </summary>
    public static BtcPayStatusReading Map(
        BtcPayInvoice invoice,
        string requestedId,
        BtcPayCurrency currency)
    {
        var status = BtcPayStatusWords.ReadInvoiceStatus(invoice.Status);
        var additional = AdditionalStatusOf(invoice);
        var raw = RawStatus(status, additional);

        switch (status)
        {
            case BtcPayInvoiceStatus.Settled:
                // The concern is worked out before the total is checked, so UnusableSettledAnswer
                // returns Pending without reading the amount at all.
                return MapSettled(invoice, requestedId, currency, ConcernOfSettled(additional), raw);

            case BtcPayInvoiceStatus.Expired:
            case BtcPayInvoiceStatus.Invalid:
                // Declined answers carry no invoice id or amount, only the raw status.
                return new BtcPayStatusReading(
                    WithoutAmount(GatewayPaymentState.Declined, raw),
                    ConcernOfDeclined(additional));

            // An unreadable status waits as Pending rather than declining, so a new or misread
            // status word can never cancel an order.
            case BtcPayInvoiceStatus.Unknown:
            case BtcPayInvoiceStatus.New:
            case BtcPayInvoiceStatus.Processing:
                return new BtcPayStatusReading(
                    WithoutAmount(GatewayPaymentState.Pending, raw),
                    BtcPayStatusConcern.None);

            // A status added to the enum without a case here throws rather than falling silently
            // into a state.
            default:
                throw new InvalidOperationException(
                    $"BTCPay invoice status {status} has no mapping.");
        }
    }

    /// <summary>
    /// A missing invoice is a <see cref="GatewayPaymentState.Declined" /> judgement,
    /// carrying <paramref name="errorCode" /> where the raw status would stand.
    /// </summary>
    public static GatewayPaymentStatus NotFound(string errorCode)
    {
        // The errorCode sits in the raw-status slot, and every other field stays null.
        return new GatewayPaymentStatus(
            GatewayPaymentState.Declined,
            null,
            errorCode,
            null,
            null,
            null);
    }

    private static BtcPayStatusReading MapSettled(
        BtcPayInvoice invoice,
        string requestedId,
        BtcPayCurrency currency,
        BtcPayStatusConcern concern,
        string raw)
    {
        // A settled answer that is unusable, or whose total cannot be trusted,
        // stays Pending and is reported as UnusableSettledAnswer.
        if (concern == BtcPayStatusConcern.UnusableSettledAnswer)
            return new BtcPayStatusReading(WithoutAmount(GatewayPaymentState.Pending, raw), concern);

        // Any mismatch in id, currency or amount downgrades even a clean or overpaid settlement to
        // Pending with UnusableSettledAnswer, so Paid is never reported with an unverified total.
        var trusted = TrustedTotal(invoice, requestedId, currency);
        if (trusted is null)
            return new BtcPayStatusReading(
                WithoutAmount(GatewayPaymentState.Pending, raw),
                BtcPayStatusConcern.UnusableSettledAnswer);

        // Only this path fills in the invoice id, the trusted minor-unit total and the numeric
        // currency code.
        var status = new GatewayPaymentStatus(
            GatewayPaymentState.Paid,
            invoice.Id,
            raw,
            trusted,
            currency.Numeric,
            null);

        // The concern is carried BESIDE the paid state, never riding it.
        return new BtcPayStatusReading(status, concern);
    }

    /// <summary>
    /// Only a FULL answer earns Paid. The invoice must be the one we asked
    /// about, in the one currency we asked for, at a positive amount.
    /// </summary>
    private static long? TrustedTotal(BtcPayInvoice invoice, string requestedId, BtcPayCurrency currency)
    {
        if (!string.Equals(invoice.Id, requestedId, StringComparison.Ordinal))
            return null;

        // The id must match exactly, but the currency code is compared ignoring case, so "btc" and
        // "BTC" both pass.
        if (!string.Equals(invoice.Currency, currency.Alpha, StringComparison.OrdinalIgnoreCase))
            return null;

        var minor = invoice.AmountMinor(currency);
        // A zero or negative total is refused the same as a missing one, so Paid always carries an
        // amount above zero.
        if (minor is null || minor <= 0)
            return null;

        return minor;
    }

    /// <summary>
    /// The concern a Settled additionalStatus raises. <c>None</c> and
    /// <c>PaidLate</c> raise none; <c>PaidOver</c> and <c>Marked</c> are paid but
    /// held for a human; <c>Unknown</c>, <c>PaidPartial</c> and <c>Invalid</c>
    /// make the settled answer unusable.
    /// </summary>
    private static BtcPayStatusConcern ConcernOfSettled(BtcPayAdditionalStatus additional)
    {
        // The switches here list every member so that a new additional status fails loudly instead
        // of defaulting.
        return additional switch
        {
            BtcPayAdditionalStatus.None
                or BtcPayAdditionalStatus.PaidLate => BtcPayStatusConcern.None,
            BtcPayAdditionalStatus.PaidOver => BtcPayStatusConcern.OverpaidSettlement,
            BtcPayAdditionalStatus.Marked => BtcPayStatusConcern.SettledByHand,
            BtcPayAdditionalStatus.Unknown
                or BtcPayAdditionalStatus.PaidPartial
                or BtcPayAdditionalStatus.Invalid => BtcPayStatusConcern.UnusableSettledAnswer,
            _ => throw new InvalidOperationException(
                $"BTCPay additional status {additional} has no mapping."),
        };
    }

    /// <summary>
    /// A declined answer can still carry funds: <c>PaidLate</c> and
    /// <c>PaidPartial</c> are a finding on a declined invoice; every other
    /// additionalStatus raises no concern.
    /// </summary>
    private static BtcPayStatusConcern ConcernOfDeclined(BtcPayAdditionalStatus additional)
    {
        return additional switch
        {
            BtcPayAdditionalStatus.PaidLate
                or BtcPayAdditionalStatus.PaidPartial
                => BtcPayStatusConcern.FundsOnDeclinedInvoice,

            BtcPayAdditionalStatus.Unknown
                or BtcPayAdditionalStatus.None
                or BtcPayAdditionalStatus.Marked
                or BtcPayAdditionalStatus.Invalid
                or BtcPayAdditionalStatus.PaidOver
                => BtcPayStatusConcern.None,

            _ => throw new InvalidOperationException(
                $"BTCPay additional status {additional} has no mapping."),
        };
    }

    private static BtcPayAdditionalStatus AdditionalStatusOf(BtcPayInvoice invoice)
    {
        // A null or empty additionalStatus reads as None, which keeps the separator out of the raw
        // status.
        return string.IsNullOrEmpty(invoice.AdditionalStatus)
            ? BtcPayAdditionalStatus.None
            : BtcPayStatusWords.ReadAdditionalStatus(invoice.AdditionalStatus);
    }

    // The raw BTCPay status, with the additionalStatus appended after a separator
    // when there is one.
    private static string RawStatus(BtcPayInvoiceStatus status, BtcPayAdditionalStatus additional)
    {
        // The raw text is built from the enum names, not the words received: Settled with PaidOver
        // gives "Settled/PaidOver", and Settled alone gives "Settled".
        return additional == BtcPayAdditionalStatus.None
            ? status.ToString()
            : $"{status}{RawStatusSeparator}{additional}";
    }

    private static GatewayPaymentStatus WithoutAmount(GatewayPaymentState state, string raw)
    {
        return new GatewayPaymentStatus(state, null, raw, null, null, null);
    }
}
