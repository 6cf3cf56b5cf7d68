// Stand-in for the host panel's plugin SDK, written from this plugin's calls; not the SDK itself.
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plugin that answers HTTP calls the host routes to it.</summary>
public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>
/// One HTTP call routed to a plugin. <paramref name="Host"/> is the host's services, which may
/// implement the host APIs a plugin can ask for.
/// </summary>
public sealed record PluginCall(
    PluginArea Area,
    PluginRouteMethod Method,
    string Route,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Headers,
    ReadOnlyMemory<byte> Body,
    object? Host);

/// <summary>The answer a plugin gives to a routed call.</summary>
public sealed record PluginReply(int Status, byte[] Body, string ContentType)
{
    public static PluginReply Problem(int status, string code)
        => new(status, JsonSerializer.SerializeToUtf8Bytes(new { code }), "application/problem+json");

    public static PluginReply Raw(int status, byte[] body, string contentType) => new(status, body, contentType);
}
