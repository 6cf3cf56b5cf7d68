namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

/// <summary>BTCPay's confirmation policy for an invoice.</summary>
internal enum BtcPaySpeedPolicy
{
    /// <summary>BTCPay's medium-speed confirmation policy.</summary>
    MediumSpeed = 1,

    /// <summary>BTCPay's low-medium-speed confirmation policy.</summary>
    LowMediumSpeed = 2,

    /// <summary>BTCPay's low-speed confirmation policy.</summary>
    LowSpeed = 3,
}
