/*
 * Records why a BTCPay call failed: the failure kind, the HTTP status (0 when none was received),
 * and BTCPay's error code when there is one. The exception message is built from these values.
 */
using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Exceptions;

/// <summary>A BTCPay Server call that produced no usable answer.</summary>
internal sealed class BtcPayApiException : Exception
{
    public BtcPayApiException(
        BtcPayOperation operation,
        BtcPayFailureKind kind,
        int httpStatus = 0,
        string? errorCode = null)
        : base(BuildMessage(operation, kind, httpStatus, errorCode))
    {
        Kind = kind;
        // Stays 0 for failures built without a status, such as the Transport and Redirected
        // failures from FromFault.
        HttpStatus = httpStatus;
        ErrorCode = errorCode;
    }

    public BtcPayFailureKind Kind { get; }

    public int HttpStatus { get; }

    public string? ErrorCode { get; }

    /// <summary>
    /// For example, RateLimited with status 429 and no code gives "BTCPay &lt;operation&gt; failed:
    /// rate limited (HTTP 429).". A kind without a case here makes the constructor throw.
    /// </summary>
    private static string BuildMessage(
        BtcPayOperation operation,
        BtcPayFailureKind kind,
        int httpStatus,
        string? errorCode)
    {
        // The API key is never printed: BTCPay puts it in the request header.
        string detail = kind switch
        {
            BtcPayFailureKind.Transport => "no usable response",
            BtcPayFailureKind.Refused or BtcPayFailureKind.InvoiceNotFound => $"HTTP {httpStatus}",
            BtcPayFailureKind.UnreadableAnswer => "unreadable answer",
            BtcPayFailureKind.Redirected => "answered from another address",
            BtcPayFailureKind.RateLimited => $"rate limited (HTTP {httpStatus})",
            BtcPayFailureKind.ServerError => $"server error (HTTP {httpStatus})",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "The failure kind has no message.")
        };
        // The code is appended with a leading space only when it is non-empty.
        string code = string.IsNullOrEmpty(errorCode) ? string.Empty : $" {errorCode}";

        return $"BTCPay {operation} failed: {detail}{code}.";
    }
}
