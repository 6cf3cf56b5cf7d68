using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Time.Testing;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Exceptions;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Tests;

public sealed class ApiClientFailureTests
{
    [Theory]
    [InlineData(429, "", nameof(BtcPayFailureKind.RateLimited))]
    [InlineData(502, "<html>", nameof(BtcPayFailureKind.ServerError))]
    [InlineData(404, """{"code":"store-not-found"}""", nameof(BtcPayFailureKind.Refused))]
    [InlineData(404, """{"code":"invoice-not-found"}""", nameof(BtcPayFailureKind.InvoiceNotFound))]
    [InlineData(302, "", nameof(BtcPayFailureKind.Refused))]
    public async Task An_answer_is_read_as_its_failure_kind(int status, string body, string kind)
    {
        var failure = await FailureOf(request => ScriptedHandler.Json(request, (HttpStatusCode)status, body));

        Assert.Equal((kind, status), (failure.Kind.ToString(), failure.HttpStatus));
    }

    [Fact]
    public async Task An_answer_from_another_host_is_refused_as_redirected()
    {
        var failure = await FailureOf(request => ScriptedHandler.Json(
            new HttpRequestMessage(HttpMethod.Get, "https://evil.example.net/api/v1/x"), HttpStatusCode.OK, "{}"));

        Assert.Equal(BtcPayFailureKind.Redirected, failure.Kind);
    }

    [Fact]
    public async Task An_answer_over_the_size_limit_or_not_an_invoice_is_unreadable()
    {
        var tooLarge = await FailureOf(request => ScriptedHandler.Json(
            request, HttpStatusCode.OK, "\"" + new string('a', BtcPayApiClient.MaxResponseBytes) + "\""));
        var notAnInvoice = await FailureOf(request => ScriptedHandler.Json(request, HttpStatusCode.OK, "[1]"));

        Assert.Equal((BtcPayFailureKind.UnreadableAnswer, 200), (tooLarge.Kind, tooLarge.HttpStatus));
        Assert.Equal(BtcPayFailureKind.UnreadableAnswer, notAnInvoice.Kind);
    }

    [Fact]
    public async Task A_server_that_never_answers_times_out_as_transport_on_the_given_clock()
    {
        FakeTimeProvider time = new();
        TaskCompletionSource asked = new(TaskCreationOptions.RunContinuationsAsynchronously);
        ScriptedHandler silent = new(async (request, ct) =>
        {
            asked.SetResult();
            await Task.Delay(Timeout.Infinite, ct).WaitAsync(TimeSpan.FromSeconds(10));
            return ScriptedHandler.Json(request, HttpStatusCode.OK, "{}");
        });
        var call = FailureOf(silent, time);
        await asked.Task;
        time.Advance(TimeSpan.FromSeconds(31));

        Assert.Equal(BtcPayFailureKind.Transport, (await call).Kind);
    }

    [Fact]
    public async Task A_failed_connection_is_transport()
    {
        var failure = await FailureOf(_ => throw new HttpRequestException("refused"));

        Assert.Equal(BtcPayFailureKind.Transport, failure.Kind);
    }

    [Theory]
    [InlineData(HttpStatusCode.Forbidden, "")]
    [InlineData(HttpStatusCode.OK, """[{"paymentMethodId":"BTC-CHAIN","enabled":false}]""")]
    public async Task A_key_that_works_without_a_usable_payment_method_is_a_health_warning(HttpStatusCode methods, string body)
    {
        var gateway = Harness.OnHandler(new ScriptedHandler(request => request.RequestUri!.AbsolutePath.EndsWith("current")
            ? ScriptedHandler.Json(request, HttpStatusCode.OK, "{}")
            : ScriptedHandler.Json(request, methods, body)));

        Assert.Equal(PluginHealth.Warning, (await gateway.GetStatusAsync(CancellationToken.None)).Health);
    }

    [Fact]
    public async Task A_refused_key_is_a_health_error()
    {
        Harness harness = new(("api_key", "wrong-key"));

        Assert.Equal(PluginHealth.Error, (await harness.Gateway.GetStatusAsync(CancellationToken.None)).Health);
    }

    private static Task<BtcPayApiException> FailureOf(Func<HttpRequestMessage, HttpResponseMessage> answer)
        => FailureOf(new ScriptedHandler(answer), TimeProvider.System);

    private static Task<BtcPayApiException> FailureOf(HttpMessageHandler handler, TimeProvider time)
    {
        BtcPayApiClient client = new(new HttpClient(handler),
            new BtcPayClientOptions("https://btcpay.example.com", "Store1", "key"), NullLogger.Instance, time);
        return Assert.ThrowsAsync<BtcPayApiException>(() => client.GetInvoiceAsync("inv1", CancellationToken.None));
    }
}
