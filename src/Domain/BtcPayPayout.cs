namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// One payout of a pull payment, as BTCPay reported it.
/// </summary>
/// <param name="State">The payout state, e.g. <c>Completed</c> or <c>Cancelled</c>.</param>
/// <param name="OriginalCurrency">The currency the pull payment asked in.</param>
/// <param name="OriginalAmount">The amount as decimal text in <see cref="OriginalCurrency"/>.</param>
internal sealed record BtcPayPayout(string? State, string? OriginalCurrency, string? OriginalAmount);
