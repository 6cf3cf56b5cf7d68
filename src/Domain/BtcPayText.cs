namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// Free text sent to BTCPay.
/// </summary>
internal static class BtcPayText
{
    /// <summary>
    /// Cuts a text to at most <paramref name="maxLength"/> characters; a shorter one comes back as it is.
    /// </summary>
    public static string Truncate(string text, int maxLength)
        => text.Length <= maxLength ? text : text[..maxLength];
}
