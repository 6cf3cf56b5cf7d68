using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Application.Interfaces;

/// <summary>Turns a verified webhook body into a typed event.</summary>
internal interface IBtcPayWebhookParser
{
    /// <summary>
    /// Reads one event from a body whose signature
    /// has already been verified.
    /// </summary>
    /// <param name="body">The exact bytes that were signed.</param>
    /// <returns>The decoded event; <c>null</c> for a body that names no event.</returns>
    BtcPayWebhookEvent? Parse(ReadOnlySpan<byte> body);
}
