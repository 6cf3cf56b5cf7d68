/*
 * Reads the invoice and store ids from a BTCPay webhook body.
 */
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

internal sealed record BtcPayWebhookWire(
    [property: JsonPropertyName("invoiceId")] string? InvoiceId,
    [property: JsonPropertyName("storeId")] string? StoreId)
{
    /// <summary>
    /// Yields an event only when both ids are non-empty, and null otherwise.
    /// </summary>
    public BtcPayWebhookEvent? ToDomain()
        => string.IsNullOrEmpty(InvoiceId) || string.IsNullOrEmpty(StoreId)
            ? null
            : new BtcPayWebhookEvent(InvoiceId, StoreId);
}
