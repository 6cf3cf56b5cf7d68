using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// BTCPay's invoice metadata — free-form order annotations plus the buyer profile used to
/// prefill the payment page. <c>orderId</c> is always sent.
/// </summary>
internal sealed record BtcPayInvoiceDraftMetadataWire(
    [property: JsonPropertyName("orderId")] string OrderId,
    [property: JsonPropertyName("itemDesc"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? ItemDesc,
    [property: JsonPropertyName("buyerEmail"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? BuyerEmail,
    [property: JsonPropertyName("buyerName"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? BuyerName,
    [property: JsonPropertyName("buyerPhone"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? BuyerPhone,
    [property: JsonPropertyName("buyerCountry"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? BuyerCountry);
