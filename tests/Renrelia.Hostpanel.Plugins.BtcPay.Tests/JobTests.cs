using System.Text;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Tests;

/// <summary>One test a job, through the gateway as the host joins it.</summary>
public sealed class JobTests
{
    private readonly Harness _harness = new();

    [Fact]
    public async Task Create_payment_opens_an_invoice_and_hands_back_the_open_one_of_the_same_order_and_amount()
    {
        PaymentSession first = await _harness.PayAsync("1001", 2195);
        PaymentSession again = await _harness.PayAsync("1001", 2195);
        PaymentSession otherAmount = await _harness.PayAsync("1001", 2500);

        Assert.Equal($"https://btcpay.example.com/i/{first.GatewayOrderId}", first.RedirectUrl);
        Assert.Equal(first, again);
        Assert.NotEqual(first.GatewayOrderId, otherAmount.GatewayOrderId);
    }

    [Fact]
    public async Task Read_status_is_pending_then_paid_with_the_amount_and_numeric_currency()
    {
        string invoiceId = (await _harness.PayAsync()).GatewayOrderId;
        GatewayPaymentStatus open = await _harness.Gateway.GetStatusAsync(invoiceId, CancellationToken.None);
        await _harness.Store.MarkInvoiceAsync(invoiceId, "Settled");
        GatewayPaymentStatus paid = await _harness.Gateway.GetStatusAsync(invoiceId, CancellationToken.None);

        Assert.Equal(GatewayPaymentState.Pending, open.State);
        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.Paid, invoiceId, "Settled", 2195, "840", null), paid);
    }

    [Fact]
    public async Task Start_refund_opens_a_pull_payment_and_a_retry_finds_it_again()
    {
        string invoiceId = await _harness.SettledInvoiceAsync();
        RefundInstruction refund = new(invoiceId, "R-1", 500);

        PaymentRefundResult started = await _harness.Gateway.StartRefundAsync(refund, CancellationToken.None);
        PaymentRefundResult retried = await _harness.Gateway.StartRefundAsync(refund, CancellationToken.None);

        Assert.Equal(PaymentRefundState.Pending, started.State);
        Assert.Equal(new Uri($"https://btcpay.example.com/pull-payments/{started.Id}"), started.ClaimUrl);
        Assert.Equal(started, retried);
    }

    [Fact]
    public async Task Read_refund_state_is_completed_once_payouts_cover_the_amount()
    {
        RefundInstruction refund = new(await _harness.SettledInvoiceAsync(), "R-1", 500);
        string pullPaymentId = (await _harness.Gateway.StartRefundAsync(refund, CancellationToken.None)).Id;
        _harness.Store.ClaimPayout(pullPaymentId, "3.00", "Completed");
        PaymentRefundResult part = await _harness.Gateway.GetRefundStateAsync(refund, pullPaymentId, CancellationToken.None);
        _harness.Store.ClaimPayout(pullPaymentId, "2.00", "Completed");
        PaymentRefundResult whole = await _harness.Gateway.GetRefundStateAsync(refund, pullPaymentId, CancellationToken.None);

        Assert.Equal(PaymentRefundState.Pending, part.State);
        Assert.Equal(PaymentRefundResult.Completed(pullPaymentId), whole);
    }

    [Fact]
    public async Task Refund_is_not_done_synchronously()
    {
        await Assert.ThrowsAsync<NotSupportedException>(
            () => _harness.Gateway.RefundAsync(new RefundInstruction("inv", "R-1", 500), CancellationToken.None));
    }

    [Fact]
    public async Task A_signed_webhook_is_answered_ok_and_the_host_is_asked_to_read_its_invoice()
    {
        string invoiceId = await _harness.SettledInvoiceAsync();
        var delivery = Assert.Single(_harness.Deliveries);

        var reply = await _harness.WebhookAsync(delivery.Body, delivery.Headers["BTCPay-Sig"][0]);

        Assert.Equal((200, "ok"), (reply.Status, Encoding.UTF8.GetString(reply.Body)));
        Assert.Equal([invoiceId], _harness.OrdersToRead);
    }

    [Fact]
    public async Task Health_check_is_ok_for_a_working_key_and_an_enabled_payment_method()
    {
        var report = await _harness.Gateway.GetStatusAsync(CancellationToken.None);

        Assert.Equal(PluginHealth.Ok, report.Health);
    }

    [Fact]
    public void Invoicing_currency_is_the_numeric_code_of_the_currency_setting()
    {
        Harness euro = new(("currency", "eur"));

        Assert.Equal("840", _harness.Gateway.CurrencyCode);
        Assert.True(euro.Gateway.AcceptsCurrency("978"));
        Assert.False(euro.Gateway.AcceptsCurrency("840"));
    }
}
