namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

/// <summary>Which BTCPay operation raised a failure.</summary>
/// <remarks>
/// Two operations against one server can warrant opposite readings: the same
/// 404 means a confirmed setup when the key was checked, and an invoice that is
/// somewhere else, or has been removed, when a status lookup asked after one.
/// </remarks>
internal enum BtcPayOperation
{
    /// <summary>An invoice is being created.</summary>
    CreateInvoice = 1,

    /// <summary>A status lookup for a known invoice.</summary>
    GetInvoice = 2,

    /// <summary>A search delegated to BTCPay's own matcher.</summary>
    FindInvoices = 3,

    /// <summary>The key is being checked for status permission.</summary>
    CheckApiKey = 4,

    /// <summary>Payment methods are being listed for setup.</summary>
    GetPaymentMethods = 5,

    /// <summary>A refund is being opened.</summary>
    RefundInvoice = 6,

    /// <summary>Refunds are being searched for an order.</summary>
    FindPullPayments = 7,

    /// <summary>A refund's state is being read.</summary>
    GetPullPayment = 8,

    /// <summary>Refund payouts are being read.</summary>
    GetPayouts = 9,
}
