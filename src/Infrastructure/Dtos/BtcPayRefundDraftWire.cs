using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// Wire-format projection of a BTCPay refund request.
/// </summary>
internal sealed record BtcPayRefundDraftWire(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("refundVariant")] string RefundVariant,
    [property: JsonPropertyName("customAmount")] string CustomAmount,
    [property: JsonPropertyName("customCurrency")] string CustomCurrency)
{
    /// <summary>
    /// refundVariant value for a custom amount and currency.
    /// </summary>
    public const string CustomVariant = "Custom";
}
