using System.Text.Json;
using System.Text.Json.Nodes;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Tests;

public sealed class InvoiceDraftTests
{
    [Theory]
    [InlineData("https://evil.example.net/i/inv1")]
    [InlineData("https://btcpay.example.com:8443/i/inv1")]
    [InlineData("https://btcpay.example.com/other/i/inv1")]
    [InlineData("https://btcpay.example.com/btc/i/inv2")]
    [InlineData("https://btcpay.example.com/btc/i/INV1")]
    [InlineData("https://user@btcpay.example.com/btc/i/inv1")]
    [InlineData("http://btcpay.example.com/btc/i/inv1")]
    public void A_checkout_link_that_does_not_open_the_invoice_on_the_server_is_refused(string link)
    {
        Assert.True(BtcPayCheckoutLinks.Opens("https://btcpay.example.com/btc/i/inv1", "https://btcpay.example.com/btc", "inv1"));
        Assert.False(BtcPayCheckoutLinks.Opens(link, "https://btcpay.example.com/btc", "inv1"));
    }

    [Fact]
    public void Payer_details_and_the_description_are_sent_as_the_checkout_can_use_them()
    {
        PaymentInstruction instruction = new("1001", 2000, Description: new string('d', 300),
            ReturnUrl: "https://panel.example.com/orders/1001", PayerEmail: " ann@example.com ",
            PayerName: "Ann\nSmith", PayerPhone: "(555) 0100", BillingCountry: "us", Language: "EN");

        JsonNode body = JsonNode.Parse(JsonSerializer.Serialize(BtcPayInvoiceDraftWire.From(
            instruction, new BtcPayCurrency("USD", "840"), new BtcPayCheckoutOptions(null, null, null, null, null, []))))!;

        Assert.Equal("20.00", (string?)body["amount"]);
        Assert.Equal(
            $$"""{"orderId":"1001","itemDesc":"{{new string('d', 255)}}","buyerEmail":"ann@example.com","buyerName":"AnnSmith","buyerCountry":"US"}""",
            body["metadata"]!.ToJsonString());
        Assert.Equal("""{"redirectURL":"https://panel.example.com/orders/1001","defaultLanguage":"en"}""",
            body["checkout"]!.ToJsonString());
    }
}
