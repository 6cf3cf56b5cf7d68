using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// The speed policy setting, read by name.
/// </summary>
internal static class BtcPaySpeedPolicies
{
    /// <summary>
    /// Reads <c>MediumSpeed</c>, <c>LowMediumSpeed</c> or <c>LowSpeed</c>, ignoring case as the
    /// currency setting does.
    /// </summary>
    /// <returns>The policy; <c>null</c> for any other text, numeric text included.</returns>
    public static BtcPaySpeedPolicy? Read(string text)
    {
        return Enum.GetValues<BtcPaySpeedPolicy>().Cast<BtcPaySpeedPolicy?>()
            .FirstOrDefault(policy => string.Equals(policy.ToString(), text, StringComparison.OrdinalIgnoreCase));
    }
}
