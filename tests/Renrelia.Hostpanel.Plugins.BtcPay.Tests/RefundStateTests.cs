using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.BtcPay.Application;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Tests;

public sealed class RefundStateTests
{
    private const string Server = "https://btcpay.example.com";
    private static readonly BtcPayCurrency Usd = new("USD", "840");

    [Fact]
    public async Task An_archived_pull_payment_with_nothing_paid_has_failed()
    {
        Harness harness = new();
        RefundInstruction refund = new(await harness.SettledInvoiceAsync(), "R-2", 300);
        string pullPaymentId = (await harness.Gateway.StartRefundAsync(refund, CancellationToken.None)).Id;
        harness.Store.ArchivePullPayment(pullPaymentId);

        var state = await harness.Gateway.GetRefundStateAsync(refund, pullPaymentId, CancellationToken.None);

        Assert.Equal(PaymentRefundResult.Failed(pullPaymentId), state);
    }

    [Fact]
    public void A_pull_payment_archived_after_a_part_was_paid_is_pending_for_an_operator_without_a_claim_page()
    {
        var reading = Map(archived: true, new BtcPayPayout("Completed", "USD", "1.00"));

        Assert.Equal(PaymentRefundResult.Pending("pp1", null), reading.Result);
        Assert.True(reading.NeedsOperator);
    }

    [Fact]
    public void Payouts_in_another_currency_or_not_completed_are_not_counted()
    {
        var reading = Map(archived: false,
            new BtcPayPayout("Completed", "EUR", "5.00"), new BtcPayPayout("AwaitingPayment", "USD", "5.00"),
            new BtcPayPayout("Completed", "USD", "-5.00"));

        Assert.Equal(PaymentRefundResult.Pending("pp1", new Uri($"{Server}/pull-payments/pp1")), reading.Result);
    }

    [Theory]
    [InlineData("https://evil.example.net/pull-payments/pp1")]
    [InlineData("https://btcpay.example.com:8443/pull-payments/pp1")]
    [InlineData("http://btcpay.example.com/pull-payments/pp1")]
    [InlineData("https://user@btcpay.example.com/pull-payments/pp1")]
    public void A_claim_page_off_the_configured_server_is_not_offered(string viewLink)
    {
        Assert.Null(BtcPayRefundStateMapper.ClaimPage(viewLink, Server));
    }

    [Fact]
    public async Task A_pull_payment_of_another_refund_is_refused()
    {
        Harness harness = new();
        string invoiceId = await harness.SettledInvoiceAsync();
        string pullPaymentId = (await harness.Gateway.StartRefundAsync(
            new RefundInstruction(invoiceId, "R-1", 500), CancellationToken.None)).Id;

        await Assert.ThrowsAsync<InvalidOperationException>(() => harness.Gateway.GetRefundStateAsync(
            new RefundInstruction(invoiceId, "R-2", 500), pullPaymentId, CancellationToken.None));
    }

    [Fact]
    public async Task A_blank_refund_id_is_refused_before_any_setting_is_read()
    {
        Harness unconfigured = new(("server_url", null), ("store_id", null), ("api_key", null));

        await Assert.ThrowsAsync<ArgumentException>(() => unconfigured.Gateway.StartRefundAsync(
            new RefundInstruction("inv1", " ", 500), CancellationToken.None));
    }

    private static BtcPayRefundStateMapper.Reading Map(bool archived, params BtcPayPayout[] payouts)
        => BtcPayRefundStateMapper.Map(
            new BtcPayPullPayment("pp1", "Refund R-1", "USD", "5.00", archived, $"{Server}/pull-payments/pp1"),
            payouts, 500, Usd, Server);
}
