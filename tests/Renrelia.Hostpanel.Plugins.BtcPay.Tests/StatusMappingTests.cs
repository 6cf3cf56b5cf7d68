using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.BtcPay.Application;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Tests;

public sealed class StatusMappingTests
{
    private static readonly BtcPayCurrency Usd = new("USD", "840");

    [Theory]
    [InlineData("Settled", "PaidOver", GatewayPaymentState.Paid, nameof(BtcPayStatusConcern.OverpaidSettlement))]
    [InlineData("Settled", "Marked", GatewayPaymentState.Paid, nameof(BtcPayStatusConcern.SettledByHand))]
    [InlineData("Settled", "PaidLate", GatewayPaymentState.Paid, nameof(BtcPayStatusConcern.None))]
    [InlineData("Settled", "PaidPartial", GatewayPaymentState.Pending, nameof(BtcPayStatusConcern.UnusableSettledAnswer))]
    [InlineData("Expired", "PaidPartial", GatewayPaymentState.Declined, nameof(BtcPayStatusConcern.FundsOnDeclinedInvoice))]
    [InlineData("Invalid", null, GatewayPaymentState.Declined, nameof(BtcPayStatusConcern.None))]
    [InlineData("Processing", "None", GatewayPaymentState.Pending, nameof(BtcPayStatusConcern.None))]
    [InlineData("Refunded", null, GatewayPaymentState.Pending, nameof(BtcPayStatusConcern.None))]
    [InlineData("6", null, GatewayPaymentState.Pending, nameof(BtcPayStatusConcern.None))]
    [InlineData("settled", null, GatewayPaymentState.Pending, nameof(BtcPayStatusConcern.None))]
    public void A_status_maps_to_its_state_and_concern(
        string status, string? additional, GatewayPaymentState state, string concern)
    {
        var reading = BtcPayInvoiceStatusMapper.Map(Invoice("inv1", status, additional), "inv1", Usd);

        Assert.Equal((state, concern), (reading.Status.State, reading.Concern.ToString()));
    }

    [Theory]
    [InlineData("other", "USD", "21.95")]
    [InlineData("inv1", "EUR", "21.95")]
    [InlineData("inv1", "USD", "21.955")]
    [InlineData("inv1", "USD", "0.00")]
    [InlineData("inv1", "USD", "2.1e1")]
    public void A_settled_answer_that_does_not_match_the_request_stays_pending(string id, string currency, string amount)
    {
        var reading = BtcPayInvoiceStatusMapper.Map(
            Invoice(id, "Settled", "None") with { Currency = currency, Amount = amount }, "inv1", Usd);

        Assert.Equal(GatewayPaymentState.Pending, reading.Status.State);
        Assert.Equal(BtcPayStatusConcern.UnusableSettledAnswer, reading.Concern);
    }

    [Fact]
    public async Task An_unknown_invoice_is_declined_with_the_error_code()
    {
        var status = await new Harness().Gateway.GetStatusAsync("NoSuchInvoice", CancellationToken.None);

        Assert.Equal((GatewayPaymentState.Declined, "invoice-not-found"), (status.State, status.RawStatus));
    }

    private static BtcPayInvoice Invoice(string id, string status, string? additional)
        => new(id, status, additional, "USD", "21.95", $"https://btcpay.example.com/i/{id}");
}
