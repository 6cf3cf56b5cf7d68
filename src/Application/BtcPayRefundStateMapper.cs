using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Application;

/// <summary>Maps BTCPay pull payments and payouts to refund outcomes.</summary>
internal static class BtcPayRefundStateMapper
{
    /// <summary>Returns success once paid refunds cover the claimed amount.</summary>
    public static Reading Map(
        BtcPayPullPayment pullPayment,
        IReadOnlyList<BtcPayPayout> payouts,
        long amountMinor,
        BtcPayCurrency currency,
        string serverAddress)
    {
        ArgumentNullException.ThrowIfNull(pullPayment);
        ArgumentNullException.ThrowIfNull(payouts);
        ArgumentNullException.ThrowIfNull(currency);

        var externalId = pullPayment.Id
            ?? throw new ArgumentException("The pull payment has no id.", nameof(pullPayment));

        long paid = 0;
        var pending = false;

        foreach (var payout in payouts)
        {
            if (payout.State == BtcPayPayoutStates.Completed)
            {
                paid += PaidMinor(payout, currency);
            }
            else if (payout.State != BtcPayPayoutStates.Cancelled)
            {
                // Any state other than the two terminal ones, including a missing state, keeps the
                // refund pending.
                pending = true;
            }
        }

        // Completed once paid covers the claim, even if other payouts are still open; e.g. a claim
        // of 5000 with completed payouts of 3000 and 2000 completes. A claim of zero or less
        // completes with no payouts at all.
        if (paid >= amountMinor)
        {
            return new Reading(PaymentRefundResult.Completed(externalId), NeedsOperator: false);
        }

        var archived = pullPayment.Archived ?? false;
        // Fails only when the pull payment is archived and nothing was ever paid or is still open.
        // Archived with a partial payment falls through as pending, flagged for an operator.
        if (archived && !pending && paid == 0)
        {
            return new Reading(PaymentRefundResult.Failed(externalId), NeedsOperator: false);
        }

        // An archived pull payment can no longer be claimed, so no claim page is offered.
        var claimUrl = archived ? null : ClaimPage(pullPayment.ViewLink, serverAddress);

        return new Reading(
            PaymentRefundResult.Pending(externalId, claimUrl),
            NeedsOperator: archived && !pending);
    }

    /// <summary>The refunded amount this payout already paid, in minor units.</summary>
    private static long PaidMinor(BtcPayPayout payout, BtcPayCurrency currency)
    {
        // A payout answer names the coin it is denominated in. A figure in any
        // other coin is not counted, so it is never read in the wrong currency's
        // minor units.
        if (!string.Equals(
                payout.OriginalCurrency,
                currency.Alpha,
                StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrEmpty(payout.OriginalAmount))
        {
            return 0;
        }

        try
        {
            // Clamped at zero so a negative figure can never reduce the paid total.
            return Math.Max(0L, PluginMoney.ToMinorUnits(payout.OriginalAmount, currency.Alpha));
        }
        catch (Exception exception) when (exception is FormatException or OverflowException)
        {
            // A figure in no representable shape cannot be counted as paid.
            return 0;
        }
    }

    /// <summary>Accepts a claim page only on the server this invoice belongs to.</summary>
    internal static Uri? ClaimPage(string? viewLink, string? serverAddress)
    {
        // Host and port must both match the server's, so a link naming another port on the same
        // host is refused.
        if (!Uri.TryCreate(viewLink, UriKind.Absolute, out var claim)
            || !Uri.TryCreate(serverAddress, UriKind.Absolute, out var server)
            || !string.Equals(claim.Host, server.Host, StringComparison.OrdinalIgnoreCase)
            || claim.Port != server.Port
            || !PaymentRefundResult.IsAcceptableClaimUrl(claim))
        {
            return null;
        }

        return claim;
    }

    /// <summary>One mapped reading.</summary>
    /// <param name="Result">The outcome the module's gateway answers.</param>
    /// <param name="NeedsOperator">An operator must act outside the gateway.</param>
    internal sealed record Reading(PaymentRefundResult Result, bool NeedsOperator);
}
