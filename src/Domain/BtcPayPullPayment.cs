namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// A pull payment, as BTCPay reported it: the refund a payer claims in their own wallet.
/// </summary>
/// <param name="Id">The pull payment id.</param>
/// <param name="Name">The name it was created with, which ties it to one refund.</param>
/// <param name="Currency">The currency its amount is in.</param>
/// <param name="Amount">The amount as decimal text in <see cref="Currency"/>'s major units.</param>
/// <param name="Archived">Whether it can no longer be claimed; <c>null</c> when the answer omitted it.</param>
/// <param name="ViewLink">The page the payer claims it on.</param>
internal sealed record BtcPayPullPayment(
    string? Id,
    string? Name,
    string? Currency,
    string? Amount,
    bool? Archived,
    string? ViewLink);
