using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// BTCPay's <c>InvoiceCheckout</c> object — only the fields the plugin actually populates.
/// </summary>
internal sealed record BtcPayInvoiceDraftCheckoutWire(
    [property: JsonPropertyName("redirectURL")] string RedirectUrl,
    [property: JsonPropertyName("defaultLanguage"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? DefaultLanguage,
    [property: JsonPropertyName("paymentTolerance"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] decimal? PaymentTolerance,
    [property: JsonPropertyName("expirationMinutes"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? ExpirationMinutes,
    [property: JsonPropertyName("monitoringMinutes"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? MonitoringMinutes,
    [property: JsonPropertyName("speedPolicy"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? SpeedPolicy,
    [property: JsonPropertyName("defaultPaymentMethod"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? DefaultPaymentMethod,
    [property: JsonPropertyName("paymentMethods"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<string>? PaymentMethods);
