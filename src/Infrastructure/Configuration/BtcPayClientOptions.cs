/*
 * Holds the BTCPay server address, store id and API key, and throws at construction if any of them
 * is null, empty or whitespace.
 */
namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Configuration;

/// <summary>
/// Strongly-typed projection of the BTCPay configuration values.
/// </summary>
internal sealed class BtcPayClientOptions
{
    public BtcPayClientOptions(string serverAddress, string storeId, string apiKey)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(serverAddress);
        ArgumentException.ThrowIfNullOrWhiteSpace(storeId);
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);

        ServerAddress = serverAddress;
        StoreId = storeId;
        ApiKey = apiKey;
    }

    public string ServerAddress { get; }
    public string StoreId { get; }
    public string ApiKey { get; }

    /// <summary>
    /// Prints the address and store id but shows the API key only as asterisks.
    /// </summary>
    public override string ToString()
        => $"BtcPayClientOptions {{ ServerAddress = {ServerAddress}, StoreId = {StoreId}, ApiKey = *** }}";
}
