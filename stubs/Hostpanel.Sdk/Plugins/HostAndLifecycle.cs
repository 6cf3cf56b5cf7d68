// Stand-in for the host panel's plugin SDK, written from this plugin's calls; not the SDK itself.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Host
{
    /// <summary>What the host offers a payment plugin to call back.</summary>
    public interface IPluginHostPaymentApi
    {
        /// <summary>Asks the host to read that payment's status through the plugin soon.</summary>
        Task RequestOrderReadAsync(string gatewayOrderId, CancellationToken ct);
    }
}

namespace Hostpanel.Sdk.Plugins.Lifecycle
{
    /// <summary>A plugin that reports whether it can work with its current settings.</summary>
    public interface IPluginStatus
    {
        Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
    }

    public sealed record PluginStatusReport(PluginHealth Health, string Message);
}
