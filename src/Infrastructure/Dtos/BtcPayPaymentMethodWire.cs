using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// Wire-format projection of a BTCPay payment method; only <see cref="Enabled"/> is read.
/// </summary>
internal sealed record BtcPayPaymentMethodWire(
    [property: JsonPropertyName("enabled")] bool? Enabled = null);
