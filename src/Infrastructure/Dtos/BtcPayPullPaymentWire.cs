using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

/// <summary>
/// A missing "archived" stays null, which is distinct from false.
/// </summary>
internal sealed record BtcPayPullPaymentWire(
    [property: JsonPropertyName("id")] string? Id,
    [property: JsonPropertyName("name")] string? Name = null,
    [property: JsonPropertyName("currency")] string? Currency = null,
    [property: JsonPropertyName("amount")]
    [property: JsonConverter(typeof(BtcPayAmountTextConverter))]
    string? Amount = null,
    [property: JsonPropertyName("archived")] bool? Archived = null,
    [property: JsonPropertyName("viewLink")] string? ViewLink = null)
{
    /// <summary>
    /// Fields pass unchanged, including a null Archived, and are not validated here.
    /// </summary>
    public BtcPayPullPayment ToDomain() => new(Id, Name, Currency, Amount, Archived, ViewLink);
}
