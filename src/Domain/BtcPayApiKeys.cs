using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// BTCPay API keys: what counts as one.
/// </summary>
/// <remarks>
/// The key travels in an <c>Authorization: token &lt;key&gt;</c> header, so it has to be made of
/// characters that can legally appear in a header value — anything else would fail deep in the
/// middleware, and only once the very first call is made. Refusing it here is cheaper and kinder.
/// </remarks>
internal static class BtcPayApiKeys
{
    private const char FirstVisible = '!';
    private const char LastVisible = '~';

    /// <summary>
    /// Checks that a key is usable in an <c>Authorization</c> header.
    /// </summary>
    /// <param name="apiKey">The candidate key.</param>
    /// <returns><c>true</c> when it is non-empty and every character is a printable ASCII one; otherwise <c>false</c>.</returns>
    public static bool IsWellFormed([NotNullWhen(true)] string? apiKey)
    {
        // '!' through '~' is printable ASCII without the space. A key holding a space, a tab or
        // any non-ASCII character is refused, as are null and empty.
        return !string.IsNullOrEmpty(apiKey) && apiKey.All(static c => c is >= FirstVisible and <= LastVisible);
    }
}
