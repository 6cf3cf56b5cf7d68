namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// A webhook delivery that names an invoice of a store.
/// </summary>
/// <param name="InvoiceId">The invoice the event is about.</param>
/// <param name="StoreId">The store that sent it.</param>
internal sealed record BtcPayWebhookEvent(string InvoiceId, string StoreId);
