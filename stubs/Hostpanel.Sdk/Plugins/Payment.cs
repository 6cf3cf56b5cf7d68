// Stand-in for the host panel's plugin SDK, written from this plugin's calls; not the SDK itself.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

public interface IPaymentPlugin
{
    /// <summary>The ISO 4217 numeric code, as text, of the currency the plugin charges in.</summary>
    string CurrencyCode { get; }

    bool AcceptsCurrency(string currencyNumeric);

    Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct);

    Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct);

    Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct);
}

public interface IPaymentRefundStatePlugin
{
    Task<PaymentRefundResult> StartRefundAsync(RefundInstruction instruction, CancellationToken ct);

    Task<PaymentRefundResult> GetRefundStateAsync(
        RefundInstruction instruction, string gatewayReference, CancellationToken ct);
}

/// <summary>What the host asks to be paid for one order.</summary>
public sealed record PaymentInstruction(
    string OrderNumber,
    long AmountMinor,
    string? Description = null,
    string? ReturnUrl = null,
    string? PayerEmail = null,
    string? PayerName = null,
    string? PayerPhone = null,
    string? BillingCountry = null,
    string? Language = null);

/// <summary>The payment the plugin opened, and where the payer is sent to make it.</summary>
public sealed record PaymentSession(string GatewayOrderId, string RedirectUrl);

/// <summary>What a payment stands at, as the plugin read it from its gateway.</summary>
public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    string? GatewayOrderId,
    string? RawStatus,
    long? AmountMinor,
    string? CurrencyNumeric,
    string? FailureReason);

/// <summary>What the host asks to be refunded of one payment.</summary>
public sealed record RefundInstruction(string GatewayOrderId, string RefundId, long AmountMinor);

/// <summary>Where a refund stands: its gateway id and, while pending, the page the payer claims it on.</summary>
public sealed record PaymentRefundResult(PaymentRefundState State, string Id, Uri? ClaimUrl)
{
    public static PaymentRefundResult Completed(string id) => new(PaymentRefundState.Completed, id, null);

    public static PaymentRefundResult Failed(string id) => new(PaymentRefundState.Failed, id, null);

    public static PaymentRefundResult Pending(string id, Uri? claimUrl) => new(PaymentRefundState.Pending, id, claimUrl);

    /// <summary>A claim page the host shows a payer: an absolute https address without user info.</summary>
    public static bool IsAcceptableClaimUrl(Uri claimUrl)
        => claimUrl.IsAbsoluteUri && claimUrl.Scheme == Uri.UriSchemeHttps && claimUrl.UserInfo.Length == 0;
}
