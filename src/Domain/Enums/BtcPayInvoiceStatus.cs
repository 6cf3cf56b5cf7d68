namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

/// <summary>BTCPay's own condition for an invoice.</summary>
internal enum BtcPayInvoiceStatus
{
    /// <summary>BTCPay gave no status, or one this version does not map.</summary>
    Unknown = 1,

    /// <summary>Open and expecting payment.</summary>
    New = 2,

    /// <summary>A payment is in flight but not yet confirmed.</summary>
    Processing = 3,

    /// <summary>The window closed before payment was recognised.</summary>
    Expired = 4,

    /// <summary>Payment arrived but could not be matched to this invoice.</summary>
    Invalid = 5,

    /// <summary>Confirmed paid and complete.</summary>
    Settled = 6,
}
