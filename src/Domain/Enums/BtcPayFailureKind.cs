namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

/// <summary>Why a BTCPay request did not produce an answer to act on.</summary>
/// <remarks>
/// The client layer picks the kind, so the operation and caller layers decide
/// what each failure means without re-parsing an HTTP status — and an unrecognised
/// status can be one kind here without changing behaviour anywhere else.
/// </remarks>
internal enum BtcPayFailureKind
{
    /// <summary>The request never received an answer.</summary>
    Transport = 1,

    /// <summary>The key or server refused the account — reconfigure, do not retry.</summary>
    Refused = 2,

    /// <summary>The answer was given, but the invoice is not on this server.</summary>
    InvoiceNotFound = 3,

    /// <summary>The answer could not be understood.</summary>
    UnreadableAnswer = 4,

    /// <summary>
    /// The server replied with a redirect — reconfigure.
    ///
    /// Surfaced rather than followed: a redirect onto another host would re-send
    /// the configured key to a server that was never validated as the store.
    /// </summary>
    Redirected = 5,

    /// <summary>The server asked to be slowed down, and how long to wait.</summary>
    RateLimited = 6,

    /// <summary>The server itself failed while serving the request.</summary>
    ServerError = 7,
}
