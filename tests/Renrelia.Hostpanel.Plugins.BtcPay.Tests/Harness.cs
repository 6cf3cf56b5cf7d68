using System.Net;
using System.Security.Cryptography;
using System.Text;
using BtcPayServer;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.BtcPay.Application;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Tests;

/// <summary>The gateway joined as the host joins it: settings, the "btcpay" client on the store stand-in.</summary>
internal sealed class Harness : IPluginHostPaymentApi
{
    public const string StoreId = "Store1";
    public const string Secret = "webhook-secret";

    public Harness(params (string Key, string? Value)[] overrides)
    {
        Dictionary<string, string?> settings = new()
        {
            ["server_url"] = "https://btcpay.example.com",
            ["store_id"] = StoreId,
            ["api_key"] = "api-key-1",
            ["currency"] = "USD",
            ["webhook_secret"] = Secret,
        };
        foreach ((string key, string? value) in overrides)
        {
            settings[key] = value;
        }

        Settings = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        Store = new StandInStore(StoreId, "api-key-1", Secret, delivery =>
        {
            Deliveries.Add(delivery);
            return Task.CompletedTask;
        });
        IHttpClientFactory clients = new ServiceCollection()
            .AddHttpClient("btcpay").ConfigurePrimaryHttpMessageHandler(() => Store).Services
            .BuildServiceProvider()
            .GetRequiredService<IHttpClientFactory>();
        Gateway = new BtcPayPaymentGateway(Settings, NullLogger<BtcPayPaymentGateway>.Instance, clients);
    }

    public IConfiguration Settings { get; }
    public StandInStore Store { get; }
    public BtcPayPaymentGateway Gateway { get; }
    public List<WebhookDelivery> Deliveries { get; } = [];
    public List<string> OrdersToRead { get; } = [];

    public Task RequestOrderReadAsync(string gatewayOrderId, CancellationToken ct)
    {
        OrdersToRead.Add(gatewayOrderId);
        return Task.CompletedTask;
    }

    public Task<PaymentSession> PayAsync(string order = "1001", long amountMinor = 2195)
        => Gateway.CreatePaymentAsync(new PaymentInstruction(order, amountMinor), CancellationToken.None);

    /// <summary>An invoice the payer has paid in full.</summary>
    public async Task<string> SettledInvoiceAsync()
    {
        string invoiceId = (await PayAsync()).GatewayOrderId;
        await Store.MarkInvoiceAsync(invoiceId, "Settled");
        return invoiceId;
    }

    public Task<PluginReply> WebhookAsync(
        byte[] body, string? signature, string route = BtcPayPaymentGateway.WebhookRoute,
        PluginRouteMethod method = PluginRouteMethod.Post, PluginArea area = PluginArea.Public)
    {
        Dictionary<string, IReadOnlyList<string>> headers = signature is null ? [] : new() { ["btcpay-sig"] = [signature] };
        return Gateway.HandleAsync(new PluginCall(area, method, route, headers, body, this), CancellationToken.None);
    }

    public static string Sign(byte[] body, string secret = Secret)
        => "sha256=" + Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), body));

    /// <summary>The gateway on a handler that answers as a test needs, where the stand-in would not.</summary>
    public static BtcPayPaymentGateway OnHandler(HttpMessageHandler handler)
        => new(new Harness().Settings, NullLogger<BtcPayPaymentGateway>.Instance, new HttpClient(handler), TimeProvider.System);
}

/// <summary>Answers every request with what the function gives.</summary>
internal sealed class ScriptedHandler(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> answer)
    : HttpMessageHandler
{
    public ScriptedHandler(Func<HttpRequestMessage, HttpResponseMessage> answer)
        : this((request, _) => Task.FromResult(answer(request)))
    {
    }

    public static HttpResponseMessage Json(HttpRequestMessage request, HttpStatusCode status, string body)
        => new(status) { RequestMessage = request, Content = new StringContent(body, Encoding.UTF8, "application/json") };

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        => answer(request, ct);
}
