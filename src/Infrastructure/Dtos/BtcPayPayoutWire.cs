using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// Only state and original amount and currency are read; originalAmount may be a JSON number or
/// string.
/// </summary>
internal sealed record BtcPayPayoutWire(
    [property: JsonPropertyName("state")] string? State,
    [property: JsonPropertyName("originalCurrency")] string? OriginalCurrency = null,
    [property: JsonPropertyName("originalAmount")]
    [property: JsonConverter(typeof(BtcPayAmountTextConverter))]
    string? OriginalAmount = null)
{
    public BtcPayPayout ToDomain() => new(State, OriginalCurrency, OriginalAmount);
}
