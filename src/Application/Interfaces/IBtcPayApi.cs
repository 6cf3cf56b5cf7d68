using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Application.Interfaces;

/// <summary>Issues one BTCPay operation and hands back its answer.</summary>
/// <remarks>
/// One method per operation so a caller depends on exactly the contract it uses.
/// </remarks>
internal interface IBtcPayApi
{
    /// <summary>Creates a pending invoice.</summary>
    /// <param name="instruction">The charge the invoice is for.</param>
    /// <param name="currency">The coin the invoice is denominated in.</param>
    /// <param name="options">How the invoice is created.</param>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>The created invoice.</returns>
    Task<BtcPayInvoice> CreateInvoiceAsync(
        PaymentInstruction instruction,
        BtcPayCurrency currency,
        BtcPayCheckoutOptions options,
        CancellationToken ct);

    /// <summary>Reads one invoice by its identifier.</summary>
    /// <param name="invoiceId">The invoice to read.</param>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>The invoice BTCPay currently reports.</returns>
    Task<BtcPayInvoice> GetInvoiceAsync(string invoiceId, CancellationToken ct);

    /// <summary>
    /// Finds all invoices matching an order identifier.
    /// </summary>
    /// <param name="orderId">The order identifier to search for.</param>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>The matching invoices — possibly empty, never null.</returns>
    Task<IReadOnlyList<BtcPayInvoice>> FindInvoicesAsync(string orderId, CancellationToken ct);

    /// <summary>
    /// Confirms the key has the status permission every operation relies on.
    /// </summary>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>A task that completes once the key has been reviewed.</returns>
    Task CheckApiKeyAsync(CancellationToken ct);

    /// <summary>Counts the payment methods enabled on the store.</summary>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>The number of enabled methods; zero means none are usable.</returns>
    Task<int> CountEnabledPaymentMethodsAsync(CancellationToken ct);

    /// <summary>Refunds an amount of an invoice as a pull payment.</summary>
    /// <param name="invoiceId">The invoice the money is being returned from.</param>
    /// <param name="name">The refund's display name.</param>
    /// <param name="amountMinor">The amount, in minor units of the invoice's currency.</param>
    /// <param name="currency">The invoice's currency.</param>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>The pull payment BTCPay created or reused.</returns>
    Task<BtcPayPullPayment> RefundInvoiceAsync(
        string invoiceId,
        string name,
        long amountMinor,
        BtcPayCurrency currency,
        CancellationToken ct);

    /// <summary>Lists the store's pull payments.</summary>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>The pull payments on the store.</returns>
    Task<IReadOnlyList<BtcPayPullPayment>> FindPullPaymentsAsync(CancellationToken ct);

    /// <summary>Reads one pull payment.</summary>
    /// <param name="pullPaymentId">The pull payment to read.</param>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>The pull payment.</returns>
    Task<BtcPayPullPayment> GetPullPaymentAsync(string pullPaymentId, CancellationToken ct);

    /// <summary>Reads the refund payouts of a pull payment.</summary>
    /// <param name="pullPaymentId">The pull payment whose payouts are wanted.</param>
    /// <param name="ct">Cancels the request.</param>
    /// <returns>The payouts, possibly empty.</returns>
    Task<IReadOnlyList<BtcPayPayout>> GetPayoutsAsync(string pullPaymentId, CancellationToken ct);
}
