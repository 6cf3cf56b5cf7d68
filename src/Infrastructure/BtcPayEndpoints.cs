namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure;

/// <summary>
/// Builds BTCPay Server relative request paths.
/// </summary>
internal static class BtcPayEndpoints
{
    private const string ApiPrefix = "/api/v1";
    private const string StoresSegment = "stores";
    private const string InvoicesSegment = "invoices";
    private const string PaymentMethodsSegment = "payment-methods";
    private const string RefundSegment = "refund";
    private const string PullPaymentsSegment = "pull-payments";
    private const string PayoutsSegment = "payouts";

    /// <summary>Upper bound on invoices read for one order.</summary>
    private const int MaxInvoicesOfOrder = 10;

    /// <summary>Path of the call validating the API key. Fixed, the route carries no id.</summary>
    public const string CurrentApiKey = ApiPrefix + "/api-keys/current";

    /// <summary>
    /// Each id is escaped as a data string, so a slash or question mark stays inside its own
    /// segment. For example, "a/b" becomes "a%2Fb".
    /// </summary>
    public static string Invoices(string storeId) =>
        $"{ApiPrefix}/{StoresSegment}/{Uri.EscapeDataString(storeId)}/{InvoicesSegment}";

    public static string Invoice(string storeId, string invoiceId) =>
        Invoices(storeId) + "/" + Uri.EscapeDataString(invoiceId);

    /// <summary>
    /// The order id is escaped as a query value, so "7&amp;x" becomes "7%26x" and cannot add a
    /// parameter. Invoices beyond the tenth are not returned.
    /// </summary>
    public static string InvoicesOfOrder(string storeId, string orderId) =>
        $"{Invoices(storeId)}?orderId={Uri.EscapeDataString(orderId)}&take={MaxInvoicesOfOrder}";

    public static string InvoiceRefund(string storeId, string invoiceId) =>
        Invoice(storeId, invoiceId) + "/" + RefundSegment;

    /// <summary>
    /// <c>includeArchived</c> keeps the answer complete, archived pull payments included.
    /// </summary>
    public static string PullPaymentsOfStore(string storeId) =>
        $"{ApiPrefix}/{StoresSegment}/{Uri.EscapeDataString(storeId)}/{PullPaymentsSegment}?includeArchived=true";

    /// <summary>
    /// Pull payment and payout routes are not under a store, so these paths never carry the store
    /// id.
    /// </summary>
    public static string PullPayment(string pullPaymentId) =>
        $"{ApiPrefix}/{PullPaymentsSegment}/{Uri.EscapeDataString(pullPaymentId)}";

    /// <summary>
    /// <c>includeCancelled</c> keeps cancelled payouts in the answer.
    /// </summary>
    public static string PayoutsOfPullPayment(string pullPaymentId) =>
        PullPayment(pullPaymentId) + "/" + PayoutsSegment + "?includeCancelled=true";

    /// <summary>Enabled payment methods of the store.</summary>
    public static string EnabledPaymentMethods(string storeId) =>
        $"{ApiPrefix}/{StoresSegment}/{Uri.EscapeDataString(storeId)}/{PaymentMethodsSegment}?onlyEnabled=true";
}
