using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// The invoice options an operator can set, exactly as they are stored.
/// </summary>
/// <param name="PaymentTolerance">The percentage margin that still counts as paid in full.</param>
/// <param name="ExpirationMinutes">Minutes before an unpaid invoice stops being payable.</param>
/// <param name="MonitoringMinutes">Minutes for which BTCPay keeps tracking the invoice.</param>
/// <param name="SpeedPolicy">How many confirmations BTCPay waits for before marking the invoice valid.</param>
/// <param name="DefaultPaymentMethod">The payment method shown by default; <c>null</c> when unset.</param>
/// <param name="PaymentMethods">The payment methods the invoice offers; empty when unset.</param>
/// <remarks>
/// Kept in its raw form because that is what the payment settings form round-trips.
/// </remarks>
internal sealed record BtcPayCheckoutOptions(
    decimal? PaymentTolerance,
    int? ExpirationMinutes,
    int? MonitoringMinutes,
    BtcPaySpeedPolicy? SpeedPolicy,
    string? DefaultPaymentMethod,
    IReadOnlyList<string> PaymentMethods)
{
    private const int MaxPaymentMethodLength = 64;

    /// <summary>
    /// Checks that a string is a well-formed payment method id: letters, digits, hyphens and underscores only, at most 64 characters.
    /// </summary>
    /// <param name="id">The candidate payment method id.</param>
    /// <returns><c>true</c> when the id has a usable shape; otherwise <c>false</c>.</returns>
    public static bool IsPaymentMethodId(string? id)
    {
        // The property pattern also refuses null, so the scan below never sees it. A 65-character
        // id fails here without being scanned.
        if (id is not { Length: > 0 and <= MaxPaymentMethodLength })
        {
            return false;
        }

        // ASCII only: accented and other non-Latin letters, which char.IsLetterOrDigit would
        // accept, are rejected.
        return id.All(c => char.IsAsciiLetterOrDigit(c) || BtcPayCharacters.IsHyphenOrUnderscore(c));
    }
}
