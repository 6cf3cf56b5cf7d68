namespace Renrelia.Hostpanel.Plugins.BtcPay.Application.Interfaces;

/// <summary>Decides whether a webhook delivery is authentic.</summary>
internal interface IBtcPayWebhookVerifier
{
    /// <summary>
    /// Checks a delivery against the per-store secret.
    /// </summary>
    /// <param name="secret">The shared secret the header is checked against.</param>
    /// <param name="signature">The header's value, exactly as it arrived.</param>
    /// <param name="body">The raw request body, whose bytes the signature covers.</param>
    /// <returns><see langword="true"/> if the body matches the signature.</returns>
    bool IsAuthentic(string? secret, string? signature, ReadOnlySpan<byte> body);
}
