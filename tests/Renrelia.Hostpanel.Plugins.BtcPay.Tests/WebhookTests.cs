using System.Text;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Tests;

public sealed class WebhookTests
{
    private static readonly byte[] Event = Encoding.UTF8.GetBytes(
        $$"""{"type":"InvoiceSettled","storeId":"{{Harness.StoreId}}","invoiceId":"inv1"}""");

    [Fact]
    public async Task Without_a_secret_every_webhook_is_refused()
    {
        Harness harness = new(("webhook_secret", " "));

        var reply = await harness.WebhookAsync(Event, Harness.Sign(Event, " "));

        Assert.Equal(400, reply.Status);
        Assert.Empty(harness.OrdersToRead);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("sha256=00")]
    [InlineData("other-secret")]
    public async Task A_delivery_without_the_store_signature_is_refused(string? signedWith)
    {
        Harness harness = new();
        string? signature = signedWith switch
        {
            null => null,
            "other-secret" => Harness.Sign(Event, signedWith),
            _ => signedWith,
        };

        var reply = await harness.WebhookAsync(Event, signature);

        Assert.Equal(400, reply.Status);
        Assert.Empty(harness.OrdersToRead);
    }

    [Theory]
    [InlineData("/Webhook", PluginRouteMethod.Post, PluginArea.Public)]
    [InlineData("/webhook", PluginRouteMethod.Get, PluginArea.Public)]
    [InlineData("/webhook", PluginRouteMethod.Post, PluginArea.Panel)]
    public async Task Another_route_method_or_area_is_not_found(string route, PluginRouteMethod method, PluginArea area)
    {
        Harness harness = new();

        var reply = await harness.WebhookAsync(Event, Harness.Sign(Event), route, method, area);

        Assert.Equal(404, reply.Status);
        Assert.Empty(harness.OrdersToRead);
    }

    [Theory]
    [InlineData("""{"type":"InvoiceSettled","storeId":"OtherStore","invoiceId":"inv1"}""")]
    [InlineData("""{"type":"InvoiceSettled","storeId":"Store1","invoiceId":"inv/1"}""")]
    [InlineData("""not json""")]
    public async Task A_verified_event_naming_no_invoice_of_the_store_is_acknowledged_without_a_read(string json)
    {
        Harness harness = new();
        byte[] body = Encoding.UTF8.GetBytes(json);

        var reply = await harness.WebhookAsync(body, Harness.Sign(body));

        Assert.Equal(200, reply.Status);
        Assert.Empty(harness.OrdersToRead);
    }
}
