using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// Single error returned by BTCPay's validation pipeline, carrying its lowercase
/// <c>code</c> field.
/// </summary>
internal sealed record BtcPayErrorWire([property: JsonPropertyName("code")] string Code);
