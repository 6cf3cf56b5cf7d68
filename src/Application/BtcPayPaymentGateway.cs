using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.BtcPay.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Exceptions;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Webhooks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Application;

/// <summary>The generic payment layer's object for the BTCPay Server payment plugin.</summary>
/// <remarks>
/// <para>
/// It builds an <see cref="IBtcPayApi" /> over the store address and API key from the settings, asks it
/// for an invoice, or reads one back, and maps the BTCPay invoice onto a gateway payment status.
/// Refunds are pull payments the payer claims in their own wallet; their progress is read back through
/// the refund state capability.
/// </para>
/// <para>
/// It receives BTCPay's webhooks as well. BTCPay signs the raw body of a webhook with the configured
/// secret and sends the signature in a header on every delivery; a delivery whose signature does not
/// match is refused. A verified event of the configured store carries no money and does not change an
/// invoice: it names the invoice to read, and the host does the reading itself through
/// <see cref="IPluginHostPaymentApi" />.
/// </para>
/// <para>
/// Public, because the host discovers it (and its setting fields) from this assembly at runtime
/// rather than naming it at compile time.
/// </para>
/// </remarks>
public sealed class BtcPayPaymentGateway : PaymentGatewayBase, IPaymentPlugin, IPaymentRefundStatePlugin, IPluginEndpoints, IPluginStatus
{
    /// <summary>The id of this plugin.</summary>
    public const string PluginId = "btcpay";

    /// <summary>The only route this gateway serves: the relative path BTCPay sends a store's webhooks to.</summary>
    public const string WebhookRoute = "/webhook";

    private const string TextPlain = "text/plain; charset=utf-8";
    private const string Acknowledged = "ok";
    private const string Refused = "Invalid signature";
    private const string NotConfigured = "Webhook secret is not configured";
    private const string RouteNotFoundCode = "route_not_found";
    private const int ForbiddenStatus = 403;
    private const int OkStatus = 200;
    private const int BadRequestStatus = 400;
    private const int NotFoundStatus = 404;

    private readonly ILogger<BtcPayPaymentGateway> _logger;
    private readonly HttpClient _http;
    private readonly TimeProvider _time;
    private readonly IBtcPayWebhookVerifier _verifier;
    private readonly IBtcPayWebhookParser _parser;

    /// <summary>Builds the gateway from the host-supplied configuration, logger and HTTP client facilities.</summary>
    public BtcPayPaymentGateway(IConfiguration configuration, ILogger<BtcPayPaymentGateway> logger,
        IHttpClientFactory httpClientFactory)
        : this(configuration, logger, httpClientFactory.CreateClient("btcpay"), TimeProvider.System)
    {
    }

    /// <summary>
    /// The public constructor picks the named "btcpay" client and the system clock. This overload
    /// takes both directly.
    /// </summary>
    internal BtcPayPaymentGateway(
        IConfiguration configuration,
        ILogger<BtcPayPaymentGateway> logger,
        HttpClient httpClient,
        TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        _logger = logger;
        _http = httpClient;
        _time = time;
        // The verifier and parser are always the concrete ones; only the HTTP client and the clock
        // come from the caller.
        _verifier = new BtcPayWebhookVerifier();
        _parser = new BtcPayWebhookParser();
    }

    private const string DefaultCurrency = "USD";
    private const string NoCurrency = "";
    private const char ListSeparator = ',';
    private const int MaxPaymentMethods = 20;
    /// <summary>
    /// Minutes in 365 days: 60 × 24 × 365 = 525,600. This is the upper bound for the expiration and
    /// monitoring settings.
    /// </summary>
    private const int MaxMinutes = 525_600;

    /// <summary>
    /// The ISO 4217 numeric, as text, of the currency the invoices are created in.
    /// </summary>
    /// <remarks>
    /// A setting that names no supported currency yields an empty text, so no invoice currency matches it.
    /// </remarks>
    public string CurrencyCode => ConfiguredCurrency()?.Numeric ?? NoCurrency;

    /// <summary>
    /// Reports whether <paramref name="currencyNumeric" /> is the currency the configured invoices are
    /// created in.
    /// </summary>
    /// <param name="currencyNumeric">Decimal column of the invoice, as text.</param>
    /// <returns>True when the invoice is in the configured currency.</returns>
    public bool AcceptsCurrency(string currencyNumeric)
    {
        BtcPayCurrency? currency = ConfiguredCurrency();

        // An unknown configured currency matches no invoice.
        return currency is not null && currency.Numeric == currencyNumeric;
    }

    /// <inheritdoc />
    public async Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct)
    {
        // The preconditions are checked before any setting is read, so they fail the same way on
        // an unconfigured box. The amount must be at least one minor unit.
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(instruction.AmountMinor);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.OrderNumber);

        // Settings are read again on every call, so a changed setting applies to the next payment.
        // The first invalid setting throws InvalidOperationException before any request is sent.
        BtcPayClientOptions options = ConfiguredOptions();
        BtcPayCurrency currency = RequireCurrency();
        BtcPayCheckoutOptions checkout = ConfiguredCheckoutOptions();
        IBtcPayApi client = CreateClient(options);

        // The first earlier invoice of this order number that BtcPayInvoiceReuse accepts for this
        // amount and currency is returned instead of a new one. An empty search result leads to
        // creating an invoice.
        BtcPayInvoice invoice = await FindReusableInvoiceAsync(client, instruction, currency, ct)
                                ?? await client.CreateInvoiceAsync(instruction, currency, checkout, ct);

        // Reused and newly created invoices both pass this check, because the payer is sent to the
        // link. A link that is not on the configured server, or that opens another invoice, is
        // never returned.
        if (!BtcPayIdentifiers.IsWellFormed(invoice.Id) ||
            !BtcPayCheckoutLinks.Opens(invoice.CheckoutLink, options.ServerAddress, invoice.Id))
        {
            throw new InvalidOperationException(
                "BTCPay: the checkout link does not open the invoice that was created on the configured server.");
        }

        return new PaymentSession(invoice.Id, invoice.CheckoutLink);
    }

    private static async Task<BtcPayInvoice?> FindReusableInvoiceAsync(
        IBtcPayApi client,
        PaymentInstruction instruction,
        BtcPayCurrency currency,
        CancellationToken ct)
    {
        IReadOnlyList<BtcPayInvoice> found = await client.FindInvoicesAsync(instruction.OrderNumber, ct);

        return found.FirstOrDefault(invoice =>
            BtcPayInvoiceReuse.IsReusable(invoice, instruction.AmountMinor, currency));
    }

    /// <inheritdoc />
    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        // The id is checked before the settings are read, so a malformed id raises
        // ArgumentException even when no store is configured.
        if (!BtcPayIdentifiers.IsWellFormed(gatewayOrderId))
        {
            throw new ArgumentException("The gateway order id is not a BTCPay invoice id.", nameof(gatewayOrderId));
        }

        BtcPayClientOptions options = ConfiguredOptions();
        BtcPayCurrency currency = RequireCurrency();
        IBtcPayApi client = CreateClient(options);

        BtcPayInvoice invoice;

        try
        {
            invoice = await client.GetInvoiceAsync(gatewayOrderId, ct);
        }
        catch (BtcPayApiException notFound) when (notFound.Kind == BtcPayFailureKind.InvoiceNotFound)
        {
            return BtcPayInvoiceStatusMapper.NotFound(notFound.ErrorCode);
        }

        BtcPayStatusReading reading = BtcPayInvoiceStatusMapper.Map(invoice, gatewayOrderId, currency);

        // A concern is logged, but the mapped status is returned as it is.
        LogConcern(reading.Concern, gatewayOrderId);

        return reading.Status;
    }

    /// <inheritdoc />
    /// <remarks>
    /// A BTCPay refund is a pull payment the payer claims in their own wallet after the call returns, so
    /// there is no synchronous refund: refunds go through <see cref="StartRefundAsync" /> and
    /// <see cref="GetRefundStateAsync" />.
    /// </remarks>
    public Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct)
        => Task.FromException<string>(new NotSupportedException(RefundNotSupported));

    /// <summary>The bookkeeping that says there is no synchronous refund.</summary>
    private const string RefundNotSupported =
        "A BTCPay Server refund is a pull payment that the payer claims in their own wallet, so it is not "
        + "a refund that is done when the call returns. It is made only through the refund state capability "
        + "of the SDK, which this host did not use.";

    /// <summary>
    /// Refunds the plugin-owned payment recorded as the refund instruction's
    /// <see cref="RefundInstruction.GatewayOrderId" /> by creating its pull payment.
    /// </summary>
    /// <remarks>
    /// Idempotent by the host's refund id: BTCPay does not reject two pull payments of the same amount
    /// to the same store, so a retried answer is recognised by the pull payment that already carries
    /// that refund's name and answered from there, not by creating another.
    /// </remarks>
    public async Task<PaymentRefundResult> StartRefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        (string invoiceId, string refundName) = CheckRefund(instruction);

        BtcPayClientOptions options = ConfiguredOptions();
        BtcPayCurrency currency = RequireCurrency();
        // Every setting is validated before the first request to BTCPay.
        IBtcPayApi client = CreateClient(options);

        IReadOnlyList<BtcPayPullPayment> existing = await client.FindPullPaymentsAsync(ct);
        // A retry is found by name: the name comes from the host's refund id, so the same refund
        // id always looks for the same name. The first well-formed match wins, and an empty list
        // falls through to creating one.
        BtcPayPullPayment? found = existing.FirstOrDefault(pull =>
            string.Equals(pull.Name, refundName, StringComparison.Ordinal)
            && BtcPayIdentifiers.IsWellFormed(pull.Id));

        if (found is not null)
        {
            _logger.LogInformation(
                "BTCPay refund {RefundId} of invoice {InvoiceId} already has pull payment {PullPaymentId}; "
                + "it is read, not created again",
                instruction.RefundId, invoiceId, found.Id);

            // An existing pull payment is read against this instruction's amount. Nothing is
            // created, so a retry never makes a second one.
            return await ReadRefundAsync(client, found.Id, instruction.AmountMinor, currency,
                options.ServerAddress, ct);
        }

        BtcPayPullPayment created = await client.RefundInvoiceAsync(
            invoiceId, refundName, instruction.AmountMinor, currency, ct);

        // The id is handed to the host as the gateway reference, and GetRefundStateAsync rejects a
        // malformed reference. A created pull payment without a usable id is refused here rather
        // than recorded.
        if (!BtcPayIdentifiers.IsWellFormed(created.Id))
        {
            throw new InvalidOperationException(
                "BTCPay: the refund answer does not name a usable pull payment id.");
        }

        _logger.LogInformation(
            "BTCPay refund {RefundId} of invoice {InvoiceId} created pull payment {PullPaymentId}",
            instruction.RefundId, invoiceId, created.Id);

        return PaymentRefundResult.Pending(
            created.Id, BtcPayRefundStateMapper.ClaimPage(created.ViewLink, options.ServerAddress));
    }

    /// <summary>
    /// Reads the paid amount of the refund the host recorded a pull payment id for.
    /// </summary>
    /// <remarks>
    /// The id is an argument, never the settings, and the pull payment it names is checked against this
    /// refund before its payouts are read.
    /// </remarks>
    public async Task<PaymentRefundResult> GetRefundStateAsync(
        RefundInstruction instruction, string gatewayReference, CancellationToken ct)
    {
        // Shape first, before the settings are read: a malformed instruction or id is the host's mistake
        // and has to be said on a box with no store configured either.
        string refundName = CheckRefund(instruction).RefundName;

        // The reference is checked before the settings, like the instruction above it.
        if (!BtcPayIdentifiers.IsWellFormed(gatewayReference))
        {
            throw new ArgumentException("The gateway reference is not a BTCPay pull payment id.", nameof(gatewayReference));
        }

        BtcPayClientOptions options = ConfiguredOptions();
        BtcPayCurrency currency = RequireCurrency();
        IBtcPayApi client = CreateClient(options);

        // A pull payment that is not the one this refund created is refused rather than read.
        BtcPayPullPayment detail = await client.GetPullPaymentAsync(gatewayReference, ct);

        // Both the id and the name derived from this refund's id must match ordinally. A reference
        // that belongs to another refund of the same store is refused even though BTCPay would
        // read it.
        if (!string.Equals(detail.Id, gatewayReference, StringComparison.Ordinal)
            || !string.Equals(detail.Name, refundName, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "BTCPay: the pull payment is not the one this refund created.");
        }

        // The pull payment that was just checked is passed on, so it is not fetched a second time.
        return await ReadRefundAsync(client, gatewayReference, instruction.AmountMinor,
            currency, options.ServerAddress, ct, detail);
    }

    /// <summary>
    /// The instruction a refund is asked with, checked before any setting is read.
    /// </summary>
    /// <remarks>
    /// Both refund paths of this gateway start here, and the first thing they check is shape: a refund
    /// for a payment that was never made, or one that names something that is not a BTCPay id, is the
    /// host's mistake and is said before the settings are read, so it is said on a box with no store
    /// configured at all the same way as on one configured wrongly.
    /// </remarks>
    private static (string InvoiceId, string RefundName) CheckRefund(RefundInstruction instruction)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        // A refund must be at least one minor unit. Zero and negative amounts are the caller's
        // mistake.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(instruction.AmountMinor);

        if (!BtcPayIdentifiers.IsWellFormed(instruction.GatewayOrderId))
        {
            throw new ArgumentException("The gateway order id is not a BTCPay invoice id.", nameof(instruction));
        }

        return (instruction.GatewayOrderId, BtcPayRefundNames.For(instruction.RefundId));
    }

    private async Task<PaymentRefundResult> ReadRefundAsync(
        IBtcPayApi client, string pullPaymentId, long amountMinor, BtcPayCurrency currency, string serverAddress,
        CancellationToken ct, BtcPayPullPayment? pull = null)
    {
        // The pull payment is fetched only when the caller did not pass one. GetRefundStateAsync
        // has already read and checked it.
        pull ??= await client.GetPullPaymentAsync(pullPaymentId, ct);
        IReadOnlyList<BtcPayPayout> payouts = await client.GetPayoutsAsync(pullPaymentId, ct);

        // The copy carries the id that was asked for. On the read path it has already been checked
        // equal to the answer's id, and on the reuse path it came from that pull payment.
        BtcPayRefundStateMapper.Reading reading = BtcPayRefundStateMapper.Map(
            pull with { Id = pullPaymentId }, payouts, amountMinor, currency, serverAddress);

        // The warning does not change the result. The mapper's reading is returned either way.
        if (reading.NeedsOperator)
        {
            _logger.LogWarning(
                "BTCPay pull payment {PullPaymentId} was archived after a part of it was paid out; settle the "
                + "rest in BTCPay Server and record it in the panel", pullPaymentId);
        }

        return reading.Result;
    }

    /// <inheritdoc />
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);

        // Anything but a public POST to exactly "/webhook" gets 404. The route is compared
        // case-sensitively.
        if (call.Area != PluginArea.Public || call.Method != PluginRouteMethod.Post || call.Route != WebhookRoute)
        {
            return PluginReply.Problem(NotFoundStatus, RouteNotFoundCode);
        }

        // Without a secret no delivery can be verified, so every webhook is refused with 400
        // before its body is looked at.
        string? secret = GetConfig(BtcPayConfigKeys.WebhookSecret)?.Trim();

        if (string.IsNullOrEmpty(secret))
        {
            _logger.LogWarning(
                "A BTCPay webhook arrived but {Setting} is not set, so it cannot be verified", BtcPayConfigKeys.WebhookSecret);

            return Text(BadRequestStatus, NotConfigured);
        }

        // The signature over the raw body decides whether the delivery was sent by the store.
        if (!_verifier.IsAuthentic(secret, HeaderValue(call.Headers, BtcPayHeaders.Signature), call.Body.Span))
        {
            _logger.LogWarning("A BTCPay webhook failed signature verification and was ignored");

            // A failed signature gets 400, not 403. ForbiddenStatus is used only for the
            // store-settings read in the status check.
            return Text(BadRequestStatus, Refused);
        }

        // Parsing happens only after the signature matched, so an unsigned body is never read as
        // an event.
        BtcPayWebhookEvent? received = _parser.Parse(call.Body.Span);
        string? store = GetConfig(BtcPayConfigKeys.StoreId)?.Trim();

        if (received is null
            || !BtcPayIdentifiers.IsWellFormed(received.InvoiceId)
            || !string.Equals(received.StoreId, store, StringComparison.Ordinal))
        {
            // A genuine answer to some other notification, or to a store this gateway does not serve:
            // acknowledged for what it is, and nothing about any order is read or changed.
            _logger.LogWarning("A verified BTCPay webhook did not name an invoice of the configured store and was dropped");

            // A verified event that names no well-formed invoice of the configured store still
            // gets 200, the same answer as a handled one, and no order read is requested.
            return Text(OkStatus, Acknowledged);
        }

        // Without the payment host API the event is only logged. The reply is still 200 because
        // the signature already checked out.
        if (call.Host is IPluginHostPaymentApi paymentApi)
        {
            await paymentApi.RequestOrderReadAsync(received.InvoiceId, ct);
        }
        else
        {
            _logger.LogInformation(
                "A BTCPay webhook for invoice {InvoiceId} was verified, but the host cannot be asked to read it now; "
                + "it settles on the host's own schedule", received.InvoiceId);
        }

        return Text(OkStatus, Acknowledged);
    }

    /// <summary>The single value a header carries, found without regard to upper or lower case.</summary>
    private static string? HeaderValue(IReadOnlyDictionary<string, IReadOnlyList<string>> headers, string name)
    {
        // Headers are scanned with a case-insensitive compare, whatever comparer the dictionary
        // was built with. Only the first value of the first matching header that has a value is
        // used.
        foreach ((string header, IReadOnlyList<string> values) in headers)
        {
            if (string.Equals(header, name, StringComparison.OrdinalIgnoreCase) && values.Count > 0)
            {
                return values[0];
            }
        }

        return null;
    }

    private static PluginReply Text(int status, string body)
        => PluginReply.Raw(status, System.Text.Encoding.UTF8.GetBytes(body), TextPlain);

    /// <summary>
    /// Verifies that the settings are valid and the configured server, store and API key are reachable and correct.
    /// </summary>
    /// <remarks>
    /// Checks the API key first, then asks the store how many payment methods it has enabled, so an
    /// unreachable address, a wrong key and a store without a wallet are all found before any payment
    /// depends on them.
    /// </remarks>
    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        IBtcPayApi client;

        try
        {
            // The settings reads report every bad or missing setting a payment needs as
            // InvalidOperationException. Only that exception becomes an Error report here.
            client = CreateClient(ConfiguredOptions());
            RequireCurrency();
            ConfiguredCheckoutOptions();
        }
        catch (InvalidOperationException misconfigured)
        {
            return new PluginStatusReport(PluginHealth.Error, misconfigured.Message);
        }

        try
        {
            await client.CheckApiKeyAsync(ct);
        }
        catch (BtcPayApiException rejected) when (rejected.Kind == BtcPayFailureKind.Refused)
        {
            return new PluginStatusReport(PluginHealth.Error, "BTCPay Server rejected the API key.");
        }
        catch (BtcPayApiException unavailable)
        {
            return new PluginStatusReport(
                PluginHealth.Error, "BTCPay Server could not be asked: " + unavailable.Message);
        }

        // A key that may not read the store settings is a warning, not an error: the key itself works.
        try
        {
            int enabled = await client.CountEnabledPaymentMethodsAsync(ct);

            return enabled > 0
                ? new PluginStatusReport(PluginHealth.Ok, "BTCPay Server accepted the API key and the store has a payment method enabled.")
                : new PluginStatusReport(PluginHealth.Warning,
                    "The API key works, but the store has no payment method enabled, so no payer can pay. "
                    + "Connect a wallet in BTCPay Server.");
        }
        catch (BtcPayApiException denied) when (denied.HttpStatus == ForbiddenStatus)
        {
            return new PluginStatusReport(PluginHealth.Warning,
                "The API key works, but it may not read the store settings, so the wallet could not be checked.");
        }
        catch (BtcPayApiException unavailable)
        {
            return new PluginStatusReport(
                PluginHealth.Error, "BTCPay Server could not be asked: " + unavailable.Message);
        }
    }

    private void LogConcern(BtcPayStatusConcern concern, string invoiceId)
    {
        switch (concern)
        {
            case BtcPayStatusConcern.UnusableSettledAnswer:
                _logger.LogWarning(
                    "BTCPay reports invoice {InvoiceId} as settled, but the answer does not match the request, "
                    + "is not in the configured currency, has no usable amount or contradicts itself, "
                    + "so it is kept pending",
                    invoiceId);
                break;

            case BtcPayStatusConcern.FundsOnDeclinedInvoice:
                _logger.LogWarning(
                    "BTCPay invoice {InvoiceId} is expired or invalid, but money arrived for it; "
                    + "resolve it in BTCPay", invoiceId);
                break;

            case BtcPayStatusConcern.SettledByHand:
                _logger.LogWarning(
                    "BTCPay invoice {InvoiceId} is settled because the merchant marked it so, not because a "
                    + "payment was seen; it is reported paid for the full invoice price", invoiceId);
                break;

            case BtcPayStatusConcern.OverpaidSettlement:
                _logger.LogWarning(
                    "BTCPay invoice {InvoiceId} is settled, but the payer sent more than the price; it is "
                    + "reported paid for the invoice price only, so the surplus has to be refunded in BTCPay",
                    invoiceId);
                break;

            case BtcPayStatusConcern.None:
                break;

            // A concern added without a message fails loudly instead of being dropped silently.
            default:
                throw new InvalidOperationException($"BTCPay status concern {concern} has no log message.");
        }
    }

    private IBtcPayApi CreateClient(BtcPayClientOptions options)
        => new BtcPayApiClient(_http, options, _logger, _time);

    private BtcPayClientOptions ConfiguredOptions()
    {
        // Settings are checked in the order server, store, key, and the first invalid one is
        // reported. Require trims each value.
        string? server = Require(BtcPayConfigKeys.ServerUrl);

        if (!BtcPayServerUrls.TryNormalize(server, out string normalized))
        {
            throw new InvalidOperationException(
                "BTCPay: the 'server_url' setting must be an absolute https address of a public host, "
                + "without user info, query or fragment.");
        }

        string store = Require(BtcPayConfigKeys.StoreId);

        if (!BtcPayIdentifiers.IsWellFormed(store))
        {
            throw new InvalidOperationException(
                "BTCPay: the 'store_id' setting must be a store id: letters, digits, hyphens and underscores only.");
        }

        string key = Require(BtcPayConfigKeys.ApiKey);

        if (!BtcPayApiKeys.IsWellFormed(key))
        {
            throw new InvalidOperationException(
                "BTCPay: the 'api_key' setting must be visible ASCII characters only, with no space.");
        }

        return new BtcPayClientOptions(normalized, store, key);
    }

    private string ConfiguredCurrencyCode()
    {
        // A blank or missing setting falls back to USD. The trimmed code is looked up by
        // BtcPayCurrencies.FromAlpha.
        string? code = GetConfig(BtcPayConfigKeys.Currency);

        if (!string.IsNullOrWhiteSpace(code))
        {
            return code.Trim();
        }

        return DefaultCurrency;
    }

    private BtcPayCurrency? ConfiguredCurrency()
        => BtcPayCurrencies.FromAlpha(ConfiguredCurrencyCode());

    /// <summary>
    /// The code is read a second time only to name it in the message.
    /// </summary>
    private BtcPayCurrency RequireCurrency()
        => ConfiguredCurrency()
           ?? throw new InvalidOperationException(
               "BTCPay: '" + ConfiguredCurrencyCode() + "' is not a currency this plugin prices invoices in.");

    private BtcPayCheckoutOptions ConfiguredCheckoutOptions()
    {
        string? speedText = GetConfig(BtcPayConfigKeys.SpeedPolicy)?.Trim();
        BtcPaySpeedPolicy? speed = null;

        // A blank speed policy leaves SpeedPolicy unset. Any other text must be one of the three listed
        // names.
        if (!string.IsNullOrEmpty(speedText))
        {
            speed = BtcPaySpeedPolicies.Read(speedText) ?? throw new InvalidOperationException(
                "BTCPay: the 'speed_policy' setting must be MediumSpeed, LowMediumSpeed or LowSpeed.");
        }

        string? method = GetConfig(BtcPayConfigKeys.DefaultPaymentMethod)?.Trim();

        // A blank default method is stored as null, not as empty text.
        if (string.IsNullOrEmpty(method))
        {
            method = null;
        }
        else if (!BtcPayCheckoutOptions.IsPaymentMethodId(method))
        {
            throw new InvalidOperationException(
                "BTCPay: the 'default_payment_method' setting must be a payment method id such as BTC-CHAIN.");
        }

        // Each number setting is optional and stays null when blank. Tolerance must be 0 to 100,
        // and the minute settings must be 1 to 525,600.
        return new BtcPayCheckoutOptions(
            PaymentTolerance: ConfiguredNumber(BtcPayConfigKeys.PaymentTolerance, 0m, MaxPaymentTolerance),
            ExpirationMinutes: ConfiguredWholeNumber(BtcPayConfigKeys.ExpirationMinutes),
            MonitoringMinutes: ConfiguredWholeNumber(BtcPayConfigKeys.MonitoringMinutes),
            SpeedPolicy: speed,
            DefaultPaymentMethod: method,
            PaymentMethods: ConfiguredPaymentMethods());
    }

    private IReadOnlyList<string> ConfiguredPaymentMethods()
    {
        string? value = GetConfig(BtcPayConfigKeys.PaymentMethods);

        if (string.IsNullOrWhiteSpace(value))
        {
            // A blank list yields no ids, not an error.
            return [];
        }

        string[] ids = value.Split(ListSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // The limit counts entries before duplicates are removed. "BTC-CHAIN,,LN" gives two ids,
        // but 21 entries are refused even if they repeat.
        if (ids.Length > MaxPaymentMethods || !ids.All(BtcPayCheckoutOptions.IsPaymentMethodId))
        {
            throw new InvalidOperationException(
                "BTCPay: the 'payment_methods' setting must list at most "
                + $"{MaxPaymentMethods} payment method ids such as BTC-CHAIN, separated by commas.");
        }

        // Duplicates are dropped ordinally, keeping the first occurrence and the listed order.
        return ids.Distinct(StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// The largest value accepted for the payment tolerance.
    /// </summary>
    private const decimal MaxPaymentTolerance = 100m;

    private decimal? ConfiguredNumber(string key, decimal min, decimal max)
    {
        string? value = GetConfig(key)?.Trim();

        // A blank value means the setting is not used, so null is returned rather than a default.
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        // With NumberStyles.Number and the invariant culture, "1,440" reads as 1440 and a leading
        // sign is allowed. A negative value is then rejected by the range check.
        if (!decimal.TryParse(value, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out decimal number) || number < min
            || number > max)
        {
            throw new InvalidOperationException($"BTCPay: the '{key}' setting must be a number from {min} to {max}.");
        }

        return number;
    }

    private int? ConfiguredWholeNumber(string key)
    {
        // The range 1 to 525,600 is checked before wholeness. "90.0" is whole and passes as 90,
        // "1.5" is refused, and "0" is out of range.
        decimal? number = ConfiguredNumber(key, 1, MaxMinutes);

        if (number is null)
        {
            return null;
        }

        if (number != decimal.Truncate(number.Value))
        {
            throw new InvalidOperationException("BTCPay: the '" + key + "' setting must be a whole number of minutes.");
        }

        // The value is at most 525,600 here, so the cast never overflows int.
        return (int)number;
    }

    private string Require(string key)
    {
        string? value = GetConfig(key);

        // A whitespace-only value counts as missing, and the value is returned trimmed.
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value.Trim();
        }

        throw new InvalidOperationException("BTCPay: '" + key + "' setting is required.");
    }
}
