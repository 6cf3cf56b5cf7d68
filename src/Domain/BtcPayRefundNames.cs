namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// The name a refund's pull payment carries, which is how a retry finds it again.
/// </summary>
internal static class BtcPayRefundNames
{
    private const string Prefix = "Refund ";

    /// <summary>
    /// The same refund id always gives the same name, and two ids never the same one.
    /// </summary>
    /// <param name="refundId">The host's refund id.</param>
    /// <exception cref="ArgumentException">The id is blank: the host's mistake.</exception>
    public static string For(string refundId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(refundId);
        // The id is kept whole and untrimmed, so no two ids share a name.
        return Prefix + refundId;
    }
}
