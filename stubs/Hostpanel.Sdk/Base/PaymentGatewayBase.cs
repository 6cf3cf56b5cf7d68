// Stand-in for the host panel's plugin SDK, written from this plugin's calls; not the SDK itself.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base of a payment plugin: its id and the settings the host keeps for it.</summary>
public abstract class PaymentGatewayBase
{
    private readonly IConfiguration _configuration;

    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        _configuration = configuration;
    }

    /// <summary>One setting of this plugin, as the host holds it now; null when unset.</summary>
    protected string? GetConfig(string key) => _configuration[key];
}
