namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Configuration;

/// <summary>Stable keys for gateway configuration values.</summary>
internal static class BtcPayConfigKeys
{
    /// <summary>BTCPay Server base URL.</summary>
    public const string ServerUrl = "server_url";

    /// <summary>Store identifier on that server.</summary>
    public const string StoreId = "store_id";

    /// <summary>Server API key.</summary>
    public const string ApiKey = "api_key";

    /// <summary>Invoicing currency code.</summary>
    public const string Currency = "currency";

    /// <summary>Accepted shortfall, as a percentage of the invoiced amount.</summary>
    public const string PaymentTolerance = "payment_tolerance";

    /// <summary>Minutes an invoice stays open for payment.</summary>
    public const string ExpirationMinutes = "expiration_minutes";

    /// <summary>Minutes BTCPay keeps monitoring after expiry.</summary>
    public const string MonitoringMinutes = "monitoring_minutes";

    /// <summary>BTCPay confirmation policy, from speed policy options.</summary>
    public const string SpeedPolicy = "speed_policy";

    /// <summary>Payment method an invoice opens with by default.</summary>
    public const string DefaultPaymentMethod = "default_payment_method";

    /// <summary>Payment methods offered on an invoice.</summary>
    public const string PaymentMethods = "payment_methods";

    /// <summary>Per-store HMAC secret, entered once the webhook is registered.</summary>
    public const string WebhookSecret = "webhook_secret";
}
