using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// All fields are nullable and passed through as received; the amount may arrive as a JSON number
/// or a string and is kept as text.
/// </summary>
internal sealed record BtcPayInvoiceWire(
    [property: JsonPropertyName("id")] string? Id,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("additionalStatus")] string? AdditionalStatus = null,
    [property: JsonPropertyName("currency")] string? Currency = null,
    [property: JsonPropertyName("amount")]
    [property: JsonConverter(typeof(BtcPayAmountTextConverter))]
    string? Amount = null,
    [property: JsonPropertyName("checkoutLink")] string? CheckoutLink = null)
{
    /// <summary>
    /// Copies fields unchanged, with no check of status, currency or amount.
    /// </summary>
    public BtcPayInvoice ToDomain() => new(Id, Status, AdditionalStatus, Currency, Amount, CheckoutLink);
}
