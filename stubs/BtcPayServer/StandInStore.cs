// Stand-in for one BTCPay Server store, written from the plugin's calls: an in-process
// HttpMessageHandler that keeps invoices, pull payments and payouts in memory and answers the
// Greenfield routes the plugin asks. It is not BTCPay Server and moves no money.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace BtcPayServer;

/// <summary>A webhook BTCPay sends for an invoice: its headers and the exact bytes signed.</summary>
public sealed record WebhookDelivery(IReadOnlyDictionary<string, IReadOnlyList<string>> Headers, byte[] Body);

/// <summary>One store of a BTCPay Server, as the Greenfield API shows it to a key of that store.</summary>
public sealed class StandInStore(
    string storeId, string apiKey, string webhookSecret, Func<WebhookDelivery, Task> deliver) : HttpMessageHandler
{
    private const string ApiPrefix = "/api/v1/";
    private const string IdAlphabet = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

    private readonly Lock _gate = new();
    private readonly List<Invoice> _invoices = [];
    private readonly List<PullPayment> _pullPayments = [];
    private readonly string[] _enabledPaymentMethods = ["BTC-CHAIN"];

    /// <summary>The invoice's status changes at BTCPay (paid, expired, marked), and its webhook is delivered.</summary>
    public Task MarkInvoiceAsync(string invoiceId, string status, string additionalStatus = "None")
    {
        lock (_gate)
        {
            Invoice invoice = FindInvoice(invoiceId)
                ?? throw new KeyNotFoundException($"No invoice {invoiceId} at the store.");
            invoice.Status = status;
            invoice.AdditionalStatus = additionalStatus;
        }

        byte[] body = JsonSerializer.SerializeToUtf8Bytes(new JsonObject
        {
            ["deliveryId"] = NewId(),
            ["type"] = "Invoice" + status,
            ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["storeId"] = storeId,
            ["invoiceId"] = invoiceId,
        });
        string signature = "sha256=" + Convert.ToHexStringLower(
            HMACSHA256.HashData(Encoding.UTF8.GetBytes(webhookSecret), body));
        return deliver(new WebhookDelivery(
            new Dictionary<string, IReadOnlyList<string>> { ["BTCPay-Sig"] = [signature] }, body));
    }

    /// <summary>A payout of <paramref name="amount"/>, in the pull payment's currency, is claimed on it.</summary>
    public void ClaimPayout(string pullPaymentId, string amount, string state)
    {
        lock (_gate)
        {
            RequirePullPayment(pullPaymentId).Payouts.Add(new Payout(NewId(), state, amount));
        }
    }

    /// <summary>The merchant archives a pull payment: nothing more can be claimed on it.</summary>
    public void ArchivePullPayment(string pullPaymentId)
    {
        lock (_gate)
        {
            RequirePullPayment(pullPaymentId).Archived = true;
        }
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        JsonNode? body = request.Content is null
            ? null
            : JsonNode.Parse(await request.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        lock (_gate)
        {
            (HttpStatusCode status, JsonNode? answer) = Answer(request, body);
            return new HttpResponseMessage(status)
            {
                RequestMessage = request,
                Content = new StringContent(answer?.ToJsonString() ?? "", Encoding.UTF8, "application/json"),
            };
        }
    }

    private (HttpStatusCode, JsonNode?) Answer(HttpRequestMessage request, JsonNode? body)
    {
        Uri address = request.RequestUri!;
        string path = address.AbsolutePath;
        int api = path.IndexOf(ApiPrefix, StringComparison.Ordinal);
        if (api < 0)
        {
            return Error(HttpStatusCode.NotFound, "not-found", "No such route.");
        }

        if (request.Headers.Authorization is not { Scheme: "token" } auth || auth.Parameter != apiKey)
        {
            return Error(HttpStatusCode.Unauthorized, "unauthenticated", "The API key is missing or unknown.");
        }

        // Links the store hands out are on the host and under the path it was asked at.
        string site = $"https://{address.Authority}{path[..api]}";
        string[] route = path[(api + ApiPrefix.Length)..].Split('/').Select(Uri.UnescapeDataString).ToArray();
        var query = HttpUtility.ParseQueryString(address.Query);
        if (route is ["stores", var store, ..] && store != storeId)
        {
            return Error(HttpStatusCode.Forbidden, "missing-permission", "The API key has no permission on this store.");
        }

        bool get = request.Method == HttpMethod.Get;
        bool post = request.Method == HttpMethod.Post;
        return route switch
        {
            ["api-keys", "current"] when get => (HttpStatusCode.OK, new JsonObject { ["storeId"] = storeId }),
            ["stores", _, "payment-methods"] when get => (HttpStatusCode.OK, new JsonArray(_enabledPaymentMethods
                .Select(id => (JsonNode)new JsonObject { ["paymentMethodId"] = id, ["enabled"] = true }).ToArray())),
            ["stores", _, "invoices"] when post => CreateInvoice(body, site),
            ["stores", _, "invoices"] when get => (HttpStatusCode.OK, ListOf(_invoices
                .Where(i => i.OrderId == query["orderId"]).Reverse()
                .Take(int.Parse(query["take"] ?? int.MaxValue.ToString(), CultureInfo.InvariantCulture))
                .Select(i => i.ToJson()))),
            ["stores", _, "invoices", var id] when get => FindInvoice(id) is { } found
                ? (HttpStatusCode.OK, found.ToJson())
                : InvoiceNotFound(),
            ["stores", _, "invoices", var id, "refund"] when post => Refund(id, body, site),
            ["stores", _, "pull-payments"] when get => (HttpStatusCode.OK, ListOf(_pullPayments
                .Where(p => !p.Archived || query["includeArchived"] == "true").Select(p => p.ToJson()))),
            ["pull-payments", var id] when get => FindPullPayment(id) is { } found
                ? (HttpStatusCode.OK, found.ToJson())
                : PullPaymentNotFound(),
            ["pull-payments", var id, "payouts"] when get => FindPullPayment(id) is { } found
                ? (HttpStatusCode.OK, ListOf(found.Payouts
                    .Where(p => p.State != "Cancelled" || query["includeCancelled"] == "true")
                    .Select(p => p.ToJson(found))))
                : PullPaymentNotFound(),
            _ => Error(HttpStatusCode.NotFound, "not-found", "No such route."),
        };
    }

    private (HttpStatusCode, JsonNode?) CreateInvoice(JsonNode? body, string site)
    {
        string? amount = (string?)body?["amount"];
        string? currency = (string?)body?["currency"];
        if (!IsPositive(amount) || string.IsNullOrWhiteSpace(currency))
        {
            return Error(HttpStatusCode.BadRequest, "validation-error", "An invoice needs a positive amount and a currency.");
        }

        string id = NewId();
        Invoice invoice = new(id, amount!, currency, body!["metadata"]?.DeepClone() as JsonObject ?? [],
            body["checkout"]?.DeepClone(), $"{site}/i/{id}");
        _invoices.Add(invoice);
        return (HttpStatusCode.OK, invoice.ToJson());
    }

    private (HttpStatusCode, JsonNode?) Refund(string invoiceId, JsonNode? body, string site)
    {
        Invoice? invoice = FindInvoice(invoiceId);
        if (invoice is null)
        {
            return InvoiceNotFound();
        }

        if (invoice.Status != "Settled")
        {
            return Error(HttpStatusCode.BadRequest, "non-refundable", "Only a settled invoice can be refunded.");
        }

        string? amount = (string?)body?["customAmount"];
        string? currency = (string?)body?["customCurrency"];
        if ((string?)body?["refundVariant"] != "Custom" || !IsPositive(amount) || string.IsNullOrWhiteSpace(currency))
        {
            return Error(HttpStatusCode.BadRequest, "validation-error",
                "This store refunds only a Custom variant with a positive customAmount and a customCurrency.");
        }

        string id = NewId();
        PullPayment pull = new(id, (string?)body!["name"], currency, amount!, $"{site}/pull-payments/{id}");
        _pullPayments.Add(pull);
        return (HttpStatusCode.OK, pull.ToJson());
    }

    private Invoice? FindInvoice(string id) => _invoices.SingleOrDefault(i => i.Id == id);

    private PullPayment? FindPullPayment(string id) => _pullPayments.SingleOrDefault(p => p.Id == id);

    private PullPayment RequirePullPayment(string id)
        => FindPullPayment(id) ?? throw new KeyNotFoundException($"No pull payment {id} at the store.");

    private static (HttpStatusCode, JsonNode?) InvoiceNotFound()
        => Error(HttpStatusCode.NotFound, "invoice-not-found", "The invoice could not be found.");

    private static (HttpStatusCode, JsonNode?) PullPaymentNotFound()
        => Error(HttpStatusCode.NotFound, "pullpayment-not-found", "The pull payment could not be found.");

    private static bool IsPositive(string? amount)
        => decimal.TryParse(amount, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal value)
           && value > 0;

    private static JsonArray ListOf(IEnumerable<JsonNode> items) => new(items.ToArray());

    private static (HttpStatusCode, JsonNode?) Error(HttpStatusCode status, string code, string message)
        => (status, new JsonObject { ["code"] = code, ["message"] = message });

    private static string NewId() => RandomNumberGenerator.GetString(IdAlphabet, 22);

    private sealed class Invoice(
        string id, string amount, string currency, JsonObject metadata, JsonNode? checkout, string checkoutLink)
    {
        public string Id { get; } = id;
        public string? OrderId { get; } = (string?)metadata["orderId"];
        public string Status { get; set; } = "New";
        public string AdditionalStatus { get; set; } = "None";

        public JsonObject ToJson() => new()
        {
            ["id"] = Id,
            ["status"] = Status,
            ["additionalStatus"] = AdditionalStatus,
            ["currency"] = currency,
            ["amount"] = amount,
            ["checkoutLink"] = checkoutLink,
            ["metadata"] = metadata.DeepClone(),
            ["checkout"] = checkout?.DeepClone(),
        };
    }

    private sealed class PullPayment(string id, string? name, string currency, string amount, string viewLink)
    {
        public string Id { get; } = id;
        public string Currency { get; } = currency;
        public bool Archived { get; set; }
        public List<Payout> Payouts { get; } = [];

        public JsonObject ToJson() => new()
        {
            ["id"] = Id,
            ["name"] = name,
            ["currency"] = Currency,
            ["amount"] = amount,
            ["archived"] = Archived,
            ["viewLink"] = viewLink,
        };
    }

    private sealed record Payout(string Id, string State, string Amount)
    {
        public JsonObject ToJson(PullPayment pull) => new()
        {
            ["id"] = Id,
            ["pullPaymentId"] = pull.Id,
            ["state"] = State,
            ["originalCurrency"] = pull.Currency,
            ["originalAmount"] = Amount,
        };
    }
}
