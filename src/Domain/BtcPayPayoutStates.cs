namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>Known terminal states of a BTCPay refund payout.</summary>
/// <remarks>
/// BTCPay defines more states than these, but only these two are known to be
/// final — anything else, including a payout that cannot be read, stays pending
/// and is found again on the next pass.
/// </remarks>
internal static class BtcPayPayoutStates
{
    /// <summary>The refund has been paid out.</summary>
    public const string Completed = "Completed";

    /// <summary>The refund was abandoned; it will never be paid.</summary>
    public const string Cancelled = "Cancelled";
}
