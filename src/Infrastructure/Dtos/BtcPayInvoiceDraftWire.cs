using System.Text.Json.Serialization;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// Body of <c>POST /api/v1/stores/{storeId}/invoices</c>, sent when <c>CreatePaymentAsync</c>
/// opens an invoice. Field names and string-encoded
/// amounts follow the Greenfield schema: amounts travel as decimal strings, not JSON numbers,
/// and <c>checkout</c> is the <c>InvoiceCheckout</c> object rather than a flat field bag.
/// </summary>
internal sealed record BtcPayInvoiceDraftWire(
    [property: JsonPropertyName("amount")] string Amount,
    [property: JsonPropertyName("currency")] string Currency,
    [property: JsonPropertyName("metadata")] BtcPayInvoiceDraftMetadataWire Metadata,
    [property: JsonPropertyName("checkout")] BtcPayInvoiceDraftCheckoutWire Checkout)
{
    /// <summary>
    /// Cap on the free-text <c>itemDesc</c> field. Longer descriptions are
    /// truncated on draft construction rather than failing the call.
    /// </summary>
    public const int MaxDescriptionLength = 255;

    /// <summary>
    /// Builds the request body from the SDK instruction plus the tenant-configured checkout
    /// options. The currency's alpha code is sent alongside the decimal amount.
    /// </summary>
    public static BtcPayInvoiceDraftWire From(PaymentInstruction instruction, BtcPayCurrency currency, BtcPayCheckoutOptions options)
    {
        // Blank or whitespace-only descriptions become null, so itemDesc is omitted. Longer ones
        // are cut to 255 characters.
        var normalisedDescription = string.IsNullOrWhiteSpace(instruction.Description)
            ? null
            : BtcPayText.Truncate(instruction.Description, MaxDescriptionLength);

        // The amount is rendered as decimal text from minor units using the same alpha code that
        // goes into the currency field, so the number and the currency always agree.
        var amount = PluginMoney.ToDecimalText(instruction.AmountMinor, currency.Alpha);

        // orderId has no ignore condition and is always written. Buyer fields that come back null
        // are dropped.
        var metadata = new BtcPayInvoiceDraftMetadataWire(
            OrderId: instruction.OrderNumber,
            ItemDesc: normalisedDescription,
            BuyerEmail: BtcPayPayerDetails.Email(instruction.PayerEmail),
            BuyerName: BtcPayPayerDetails.Name(instruction.PayerName),
            BuyerPhone: BtcPayPayerDetails.Phone(instruction.PayerPhone),
            BuyerCountry: BtcPayPayerDetails.Country(instruction.BillingCountry));

        // An empty payment-method list becomes null, so paymentMethods is left out of the JSON
        // instead of being sent as an empty array. options.PaymentMethods itself must not be null.
        var checkout = new BtcPayInvoiceDraftCheckoutWire(
            RedirectUrl: instruction.ReturnUrl,
            DefaultLanguage: BtcPayPayerDetails.Language(instruction.Language),
            PaymentTolerance: options.PaymentTolerance,
            ExpirationMinutes: options.ExpirationMinutes,
            MonitoringMinutes: options.MonitoringMinutes,
            SpeedPolicy: options.SpeedPolicy?.ToString(),
            DefaultPaymentMethod: options.DefaultPaymentMethod,
            PaymentMethods: options.PaymentMethods.Count > 0 ? options.PaymentMethods : null);

        return new BtcPayInvoiceDraftWire(amount, currency.Alpha, metadata, checkout);
    }
}
