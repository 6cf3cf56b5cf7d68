/*
 * Checks a webhook signature of the form "sha256=<hex>" against an HMAC-SHA256 of the raw body,
 * keyed with the UTF-8 bytes of the secret. Both sides are compared as lowercase hex text in fixed
 * time.
 */
using System.Security.Cryptography;
using System.Text;
using Renrelia.Hostpanel.Plugins.BtcPay.Application.Interfaces;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Webhooks;

/// <summary>Checks the HMAC-SHA256 signature computed over the raw body.</summary>
internal sealed class BtcPayWebhookVerifier : IBtcPayWebhookVerifier
{
    private const string Prefix = "sha256=";

    public bool IsAuthentic(string? secret, string? signature, ReadOnlySpan<byte> body)
    {
        // A null or blank secret throws rather than returning false.
        ArgumentException.ThrowIfNullOrWhiteSpace(secret);

        string? normalized = signature?.Trim();
        // Surrounding whitespace is trimmed and the prefix is matched case-insensitively. A
        // missing header returns false.
        if (normalized is null || !normalized.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        byte[] computed = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), body);
        byte[] expected = Encoding.ASCII.GetBytes(
            Convert.ToHexString(computed).ToLowerInvariant());
        // Lowercasing both sides lets uppercase hex digits in the header still match.
        byte[] received = Encoding.ASCII.GetBytes(
            normalized[Prefix.Length..].ToLowerInvariant());

        // Returns false when the lengths differ, so a truncated signature fails without an
        // exception.
        return CryptographicOperations.FixedTimeEquals(expected, received);
    }
}
