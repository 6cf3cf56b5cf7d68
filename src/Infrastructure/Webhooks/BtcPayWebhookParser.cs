using System.Text.Json;
using Renrelia.Hostpanel.Plugins.BtcPay.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain;
using Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Infrastructure.Webhooks;

/// <summary>Reads the delivered JSON body.</summary>
internal sealed class BtcPayWebhookParser : IBtcPayWebhookParser
{
    public BtcPayWebhookEvent? Parse(ReadOnlySpan<byte> body)
    {
        try
        {
            return JsonSerializer.Deserialize<BtcPayWebhookWire>(body)?.ToDomain();
        }
        catch (JsonException)
        {
            // A body that is not a JSON object is, as far as the panel is concerned,
            // indistinguishable from a BTCPay event this plugin does not understand.
            return null;
        }
    }
}
