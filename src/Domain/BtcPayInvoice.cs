using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// An invoice, as BTCPay reported it.
/// </summary>
/// <param name="Id">The opaque invoice handle.</param>
/// <param name="Status">The lifecycle state (<c>New</c>, <c>Processing</c>, <c>Expired</c>, <c>Invalid</c>, <c>Settled</c>).</param>
/// <param name="AdditionalStatus">The additional state, e.g. <c>PaidPartial</c>, <c>PaidOver</c>, <c>PaidLate</c>.</param>
/// <param name="Currency">The currency the invoice is denominated in, as BTCPay spells it (the ISO alpha code, e.g. <c>USD</c>).</param>
/// <param name="Amount">The amount as a decimal string in <see cref="Currency"/>'s major units, e.g. <c>"2.00"</c> — what <see cref="AmountMinor"/> parses. <c>null</c> when the response omitted it.</param>
/// <param name="CheckoutLink">Where to send the end user.</param>
internal sealed record BtcPayInvoice(
    string Id,
    string Status,
    string? AdditionalStatus,
    string Currency,
    string? Amount,
    string CheckoutLink)
{
    /// <summary>
    /// The amount in the currency's minor units, e.g. cents. A missing or unparseable amount, or
    /// one the currency cannot be converted for, is <c>null</c>.
    /// </summary>
    /// <param name="currency">The currency <see cref="Amount"/> is denominated in.</param>
    /// <returns>The amount in <paramref name="currency"/>'s minor units; <c>null</c> when it cannot be read.</returns>
    public long? AmountMinor(BtcPayCurrency currency)
    {
        // A null currency is a caller error and throws, unlike a bad amount, which yields null.
        ArgumentNullException.ThrowIfNull(currency);
        // An empty string is treated the same as a missing amount.
        if (string.IsNullOrEmpty(Amount))
        {
            return null;
        }

        // Only FormatException and OverflowException become null. Any other exception from
        // PluginMoney still reaches the caller.
        try
        {
            // Converted from the decimal text, not by multiplying a floating-point value.
            return PluginMoney.ToMinorUnits(Amount, currency.Alpha);
        }
        catch (Exception exception) when (exception is FormatException or OverflowException)
        {
            // An amount or currency PluginMoney cannot convert counts as unreadable.
            return null;
        }
    }
}
