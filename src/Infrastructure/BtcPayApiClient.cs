/*
 * Calls the REST API of one BTCPay Server store and turns its JSON answers into domain objects.
 * Each public method builds a relative path with BtcPayEndpoints, sends it through SendAsync, then
 * parses the text with ReadOne, ReadList or ReadInvoice. SendAsync adds a JSON Accept header and a
 * "token" Authorization header carrying the configured API key. It sends through PluginHttp under
 * a 30-second timeout, checks that the answer came from the requested host, and reads at most
 * 262,144 bytes. Every failure leaves as a BtcPayApiException: transport faults through FromFault,
 * non-success statuses through Failure and KindOf, and malformed or oversized bodies as
 * UnreadableAnswer.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Http;
using Renrelia.Hostpanel.Plugins.BtcPay.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Exceptions;
using Microsoft.Extensions.Logging;
using PluginHttpFault = Hostpanel.Sdk.Plugins.Enums.PluginHttpFault;
using PluginMoney = Hostpanel.Sdk.Plugins.Payment.PluginMoney;
using PluginPaymentInstruction = Hostpanel.Sdk.Plugins.Payment.PaymentInstruction;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure;

internal sealed class BtcPayApiClient : IBtcPayApi
{
    /// <summary>
    /// Cap on the response body, 262,144 bytes (256 KiB). A larger body is not truncated and
    /// parsed; SendAsync reports it as UnreadableAnswer.
    /// </summary>
    public const int MaxResponseBytes = 262_144;

    /// <summary>
    /// Passed both to the send and to the bounded body read, so each step gets this limit.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    private const string JsonMediaType = "application/json";
    /// <summary>
    /// Scheme word put in front of the API key, which gives an Authorization header of the form
    /// "token &lt;key&gt;".
    /// </summary>
    private const string TokenScheme = "token";

    private readonly HttpClient _http;
    private readonly BtcPayClientOptions _options;
    private readonly ILogger _logger;
    private readonly PluginHttp _pluginHttp;

    public BtcPayApiClient(HttpClient http, BtcPayClientOptions options, ILogger logger, TimeProvider time)
    {
        _http = http;
        _options = options;
        _logger = logger;
        // The TimeProvider goes only to PluginHttp; this class reads no clock of its own.
        _pluginHttp = new PluginHttp(time);
    }

    /// <inheritdoc />
    public async Task<BtcPayInvoice> CreateInvoiceAsync(
        PluginPaymentInstruction instruction,
        BtcPayCurrency currency,
        BtcPayCheckoutOptions options,
        CancellationToken ct)
    {
        string body = JsonSerializer.Serialize(
            BtcPayInvoiceDraftWire.From(instruction, currency, options));
        // The store id comes from the options, so every store-scoped call targets the single
        // configured store.
        string path = BtcPayEndpoints.Invoices(_options.StoreId);
        string text = await SendAsync(HttpMethod.Post, path, BtcPayOperation.CreateInvoice, body, ct)
            .ConfigureAwait(false);
        return ReadInvoice(text, BtcPayOperation.CreateInvoice);
    }

    /// <inheritdoc />
    public async Task<BtcPayInvoice> GetInvoiceAsync(string invoiceId, CancellationToken ct)
    {
        string path = BtcPayEndpoints.Invoice(_options.StoreId, invoiceId);
        string text = await SendAsync(HttpMethod.Get, path, BtcPayOperation.GetInvoice, null, ct)
            .ConfigureAwait(false);
        return ReadInvoice(text, BtcPayOperation.GetInvoice);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BtcPayInvoice>> FindInvoicesAsync(string orderId, CancellationToken ct)
    {
        string path = BtcPayEndpoints.InvoicesOfOrder(_options.StoreId, orderId);
        string text = await SendAsync(HttpMethod.Get, path, BtcPayOperation.FindInvoices, null, ct)
            .ConfigureAwait(false);
        IReadOnlyList<BtcPayInvoiceWire> wires = ReadList<BtcPayInvoiceWire>(text, BtcPayOperation.FindInvoices);
        return wires.Select(static wire => wire.ToDomain()).ToList();
    }

    /// <inheritdoc />
    public async Task CheckApiKeyAsync(CancellationToken ct)
    {
        // The body is ignored. Success only means that SendAsync did not throw, and it throws on
        // any non-2xx status.
        await SendAsync(HttpMethod.Get, BtcPayEndpoints.CurrentApiKey,
            BtcPayOperation.CheckApiKey, null, ct).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<int> CountEnabledPaymentMethodsAsync(CancellationToken ct)
    {
        string path = BtcPayEndpoints.EnabledPaymentMethods(_options.StoreId);
        string text = await SendAsync(HttpMethod.Get, path, BtcPayOperation.GetPaymentMethods, null, ct)
            .ConfigureAwait(false);
        IReadOnlyList<BtcPayPaymentMethodWire> wires = ReadList<BtcPayPaymentMethodWire>(text, BtcPayOperation.GetPaymentMethods);
        // `!= false` counts both true and a missing (null) flag as enabled. For example, [true,
        // null, false] gives 2.
        return wires.Count(static method => method.Enabled != false);
    }

    /// <inheritdoc />
    public async Task<BtcPayPullPayment> RefundInvoiceAsync(
        string invoiceId,
        string name,
        long amountMinor,
        BtcPayCurrency currency,
        CancellationToken ct)
    {
        // A zero or negative amount throws ArgumentOutOfRangeException before any request is sent,
        // not a BtcPayApiException.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(amountMinor);

        // The custom refund variant sends an explicit amount. It is converted from minor units to
        // decimal text by PluginMoney.ToDecimalText, in the same currency code that is sent with
        // it.
        BtcPayRefundDraftWire draft = new(
            Name: name,
            RefundVariant: BtcPayRefundDraftWire.CustomVariant,
            CustomAmount: PluginMoney.ToDecimalText(amountMinor, currency.Alpha),
            CustomCurrency: currency.Alpha);

        string path = BtcPayEndpoints.InvoiceRefund(_options.StoreId, invoiceId);
        string text = await SendAsync(HttpMethod.Post, path, BtcPayOperation.RefundInvoice,
            JsonSerializer.Serialize(draft), ct).ConfigureAwait(false);
        return ReadOne<BtcPayPullPaymentWire>(text, BtcPayOperation.RefundInvoice).ToDomain();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BtcPayPullPayment>> FindPullPaymentsAsync(CancellationToken ct)
    {
        string path = BtcPayEndpoints.PullPaymentsOfStore(_options.StoreId);
        string text = await SendAsync(HttpMethod.Get, path, BtcPayOperation.FindPullPayments, null, ct)
            .ConfigureAwait(false);
        IReadOnlyList<BtcPayPullPaymentWire> wires = ReadList<BtcPayPullPaymentWire>(text, BtcPayOperation.FindPullPayments);
        return wires.Select(static wire => wire.ToDomain()).ToList();
    }

    /// <inheritdoc />
    public async Task<BtcPayPullPayment> GetPullPaymentAsync(string pullPaymentId, CancellationToken ct)
    {
        // Pull payment paths carry no store id, unlike the invoice and payment-method paths.
        string path = BtcPayEndpoints.PullPayment(pullPaymentId);
        string text = await SendAsync(HttpMethod.Get, path, BtcPayOperation.GetPullPayment, null, ct)
            .ConfigureAwait(false);
        return ReadOne<BtcPayPullPaymentWire>(text, BtcPayOperation.GetPullPayment).ToDomain();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BtcPayPayout>> GetPayoutsAsync(string pullPaymentId, CancellationToken ct)
    {
        string path = BtcPayEndpoints.PayoutsOfPullPayment(pullPaymentId);
        string text = await SendAsync(HttpMethod.Get, path, BtcPayOperation.GetPayouts, null, ct)
            .ConfigureAwait(false);
        IReadOnlyList<BtcPayPayoutWire> wires = ReadList<BtcPayPayoutWire>(text, BtcPayOperation.GetPayouts);
        return wires.Select(static wire => wire.ToDomain()).ToList();
    }

    /// <summary>
    /// A JSON null literal and malformed JSON both become UnreadableAnswer. The BtcPayApiException
    /// thrown inside the try is not a JsonException, so it passes through the catch unchanged.
    /// </summary>
    private static T ReadOne<T>(string text, BtcPayOperation operation)
        where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(text)
                   ?? throw new BtcPayApiException(operation, BtcPayFailureKind.UnreadableAnswer);
        }
        catch (JsonException)
        {
            throw new BtcPayApiException(operation, BtcPayFailureKind.UnreadableAnswer);
        }
    }

    /// <summary>
    /// Returns null only when the body exceeds MaxResponseBytes. Other PluginHttpExceptions
    /// propagate to the catch in SendAsync, which maps them through FromFault.
    /// </summary>
    private async Task<string?> ReadCappedAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            byte[] bytes = await _pluginHttp
                .ReadBoundedAsync(response, MaxResponseBytes, RequestTimeout, ct)
                .ConfigureAwait(false);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (PluginHttpException exception) when (exception.Fault == PluginHttpFault.ResponseTooLarge)
        {
            // Reported to the caller as an unreadable answer.
            return null;
        }
    }

    /// <summary>
    /// Best-effort read of BTCPay's error code from a failure body. A body that is not JSON yields
    /// null, so Failure still builds an exception from the status alone.
    /// </summary>
    private static string? ReadErrorCode(string? text)
    {
        try
        {
            return BtcPayErrorCodes.Normalize(JsonSerializer.Deserialize<BtcPayErrorWire>(text)?.Code);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Same null and malformed-JSON handling as ReadOne, followed by conversion to the domain
    /// invoice.
    /// </summary>
    private static BtcPayInvoice ReadInvoice(string text, BtcPayOperation operation)
    {
        try
        {
            return (JsonSerializer.Deserialize<BtcPayInvoiceWire>(text)
                    ?? throw new BtcPayApiException(operation, BtcPayFailureKind.UnreadableAnswer))
                .ToDomain();
        }
        catch (JsonException)
        {
            throw new BtcPayApiException(operation, BtcPayFailureKind.UnreadableAnswer);
        }
    }

    private static IReadOnlyList<T> ReadList<T>(string text, BtcPayOperation operation) where T : class
    {
        try
        {
            // A top-level null becomes UnreadableAnswer. OfType<T>() drops null elements, so
            // [null, {...}] yields one item.
            return (JsonSerializer.Deserialize<List<T>>(text)
                    ?? throw new BtcPayApiException(operation, BtcPayFailureKind.UnreadableAnswer))
                .OfType<T>()
                .ToList();
        }
        catch (JsonException)
        {
            // An element that is neither null nor an object means the same thing.
            throw new BtcPayApiException(operation, BtcPayFailureKind.UnreadableAnswer);
        }
    }

    private async Task<string> SendAsync(
        HttpMethod method,
        string path,
        BtcPayOperation operation,
        string? jsonBody,
        CancellationToken ct)
    {
        // Every path already starts with "/api/v1", so the address is formed by plain
        // concatenation onto the configured server address.
        Uri address = new(_options.ServerAddress + path);
        using HttpRequestMessage request = new(method, address);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        request.Headers.Authorization = new AuthenticationHeaderValue(TokenScheme, _options.ApiKey);
        // Only the POST calls (create invoice, refund) pass a body. GET calls send no content.
        if (jsonBody is not null)
        {
            request.Content = new StringContent(jsonBody, Encoding.UTF8, JsonMediaType);
        }

        try
        {
            using HttpResponseMessage response = await _pluginHttp
                .SendAsync(_http, request, RequestTimeout, ct)
                .ConfigureAwait(false);
            // Runs before any body is read. FromFault turns a HostRejected fault into a Redirected
            // failure.
            PluginHttp.EnsureFinalHost(response, address);

            string? text = await ReadCappedAsync(response, ct).ConfigureAwait(false);
            // An oversized body. The status is recorded in the exception even when it is a 2xx
            // status.
            if (text is null)
            {
                _logger.LogWarning(
                    "BTCPay {Operation} answered with more than {MaxBytes} bytes",
                    operation, MaxResponseBytes);
                throw new BtcPayApiException(operation, BtcPayFailureKind.UnreadableAnswer,
                    (int)response.StatusCode);
            }

            // The body is read before the status is checked, so that a failure can carry BTCPay's
            // error code.
            return response.IsSuccessStatusCode
                ? text
                : throw Failure(operation, response.StatusCode, text);
        }
        catch (PluginHttpException exception)
        {
            // Only PluginHttpException is caught. A BtcPayApiException thrown above leaves
            // unchanged.
            throw FromFault(operation, exception.Fault);
        }
    }

    /// <summary>
    /// Logs the fault and returns the exception for the caller to throw. Fault values not listed
    /// here throw ArgumentOutOfRangeException instead.
    /// </summary>
    private BtcPayApiException FromFault(BtcPayOperation operation, PluginHttpFault fault)
    {
        _logger.LogWarning("BTCPay {Operation} failed: {Fault}", operation, fault);
        return fault switch
        {
            PluginHttpFault.HostRejected =>
                new BtcPayApiException(operation, BtcPayFailureKind.Redirected),
            PluginHttpFault.Timeout or PluginHttpFault.Transport =>
                new BtcPayApiException(operation, BtcPayFailureKind.Transport),
            _ => throw new ArgumentOutOfRangeException(nameof(fault), fault, "Unknown HTTP fault.")
        };
    }

    private BtcPayApiException Failure(BtcPayOperation operation, HttpStatusCode status, string text)
    {
        string? errorCode = ReadErrorCode(text);
        _logger.LogWarning("BTCPay {Operation} answered HTTP {Status} {ErrorCode}",
            operation, (int)status, errorCode);

        // Only GetInvoice, with a 404 and BTCPay's invoice-not-found code, yields InvoiceNotFound.
        // A 404 for any other operation or code falls through to KindOf as Refused.
        if (status == HttpStatusCode.NotFound
            && operation == BtcPayOperation.GetInvoice
            && errorCode == BtcPayErrorCodes.InvoiceNotFound)
        {
            return new BtcPayApiException(operation, BtcPayFailureKind.InvoiceNotFound, (int)status, errorCode);
        }

        return new BtcPayApiException(operation, KindOf(status), (int)status, errorCode);
    }

    /// <summary>
    /// Only reached for non-success statuses. For example, 429 gives RateLimited, 404 or 302 gives
    /// Refused, and 503 gives ServerError.
    /// </summary>
    private static BtcPayFailureKind KindOf(HttpStatusCode status) => (int)status switch
    {
        < 500 when status == HttpStatusCode.TooManyRequests => BtcPayFailureKind.RateLimited,
        < 500 => BtcPayFailureKind.Refused,
        _ => BtcPayFailureKind.ServerError
    };
}
