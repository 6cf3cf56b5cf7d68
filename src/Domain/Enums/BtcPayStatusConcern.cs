namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

/// <summary>A situation the status mapping reads itself, but wants logged all the same.</summary>
internal enum BtcPayStatusConcern
{
    /// <summary>Nothing for an operator to act on.</summary>
    None = 1,

    /// <summary>The invoice reads as complete, but BTCPay will not say how it was paid.</summary>
    UnusableSettledAnswer = 2,

    /// <summary>Funds arrived on an invoice BTCPay has declined, which raises no alarm of its own.</summary>
    FundsOnDeclinedInvoice = 3,

    /// <summary>An operator marked the invoice paid, and nothing was left unpaid as a result.</summary>
    SettledByHand = 4,

    /// <summary>More arrived than was asked for, and was accepted as a complete payment all the same.</summary>
    OverpaidSettlement = 5,
}
