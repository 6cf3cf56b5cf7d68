using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Tests;

public sealed class SettingsTests
{
    [Theory]
    [InlineData("server_url", "http://btcpay.example.com")]
    [InlineData("server_url", "https://user:pass@btcpay.example.com")]
    [InlineData("server_url", "https://btcpay.example.com/?store=1")]
    [InlineData("server_url", "https://LocalHost")]
    [InlineData("server_url", "https://192.168.1.20")]
    [InlineData("server_url", "https://127.0.0.1")]
    [InlineData("server_url", "https://[::ffff:10.0.0.1]")]
    [InlineData("server_url", "https://[fe80::1]")]
    [InlineData("store_id", "my store")]
    [InlineData("api_key", "key with space")]
    [InlineData("api_key", "")]
    [InlineData("currency", "BTC")]
    [InlineData("speed_policy", "HighSpeed")]
    public async Task A_bad_setting_is_reported_as_health_error(string key, string value)
    {
        var report = await new Harness((key, value)).Gateway.GetStatusAsync(CancellationToken.None);

        Assert.Equal(PluginHealth.Error, report.Health);
        Assert.Contains(key, report.Message);
    }

    [Theory]
    [InlineData("currency", "XBT")]
    [InlineData("speed_policy", "2")]
    [InlineData("speed_policy", "Fast")]
    [InlineData("payment_tolerance", "100.5")]
    [InlineData("expiration_minutes", "1.5")]
    [InlineData("monitoring_minutes", "0")]
    [InlineData("default_payment_method", "BTC CHAIN")]
    [InlineData("payment_methods", "BTC-CHAIN,LN/X")]
    public async Task A_bad_invoice_setting_refuses_the_payment_before_any_invoice(string key, string value)
    {
        Harness harness = new((key, value));

        await Assert.ThrowsAsync<InvalidOperationException>(() => harness.PayAsync());
        // No invoice was opened for the order, so with the setting mended a new one is created.
        harness.Settings[key] = "";
        Assert.StartsWith("https://btcpay.example.com/i/", (await harness.PayAsync()).RedirectUrl);
    }

    [Fact]
    public async Task A_server_under_a_path_keeps_it_and_accepted_options_pass()
    {
        Harness harness = new(
            ("server_url", "https://btcpay.example.com/btc/"), ("speed_policy", "lowspeed"),
            ("expiration_minutes", "90.0"), ("payment_methods", "BTC-CHAIN, ,BTC-CHAIN"));

        string link = (await harness.PayAsync()).RedirectUrl;

        Assert.StartsWith("https://btcpay.example.com/btc/i/", link);
    }
}
