namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Webhooks;

/// <summary>Request headers BTCPay sends with a webhook.</summary>
internal static class BtcPayHeaders
{
    /// <summary>Signature header carrying the HMAC of the request body.</summary>
    public const string Signature = "BTCPay-Sig";
}
