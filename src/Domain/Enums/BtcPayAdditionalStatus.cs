namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

/// <summary>
/// BTCPay's view of an invoice's position relative to what was asked for.
/// </summary>
internal enum BtcPayAdditionalStatus
{
    /// <summary>BTCPay gave no usable value.</summary>
    Unknown = 1,

    /// <summary>The invoice was fully paid inside the expiration window.</summary>
    None = 2,

    /// <summary>A payment arrived after the expiration window closed.</summary>
    PaidLate = 3,

    /// <summary>The amount did not reach what was asked for, beyond the tolerance.</summary>
    PaidPartial = 4,

    /// <summary>An operator marked the invoice's state by hand.</summary>
    Marked = 5,

    /// <summary>Payment arrived with no record of what was expected.</summary>
    Invalid = 6,

    /// <summary>More was received than asked for, beyond the allowed margin.</summary>
    PaidOver = 7,
}
