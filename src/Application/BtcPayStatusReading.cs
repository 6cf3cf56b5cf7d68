using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.BtcPay.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.BtcPay.Application;

/// <summary>
/// A mapped status paired with a note for an operator judging whether to supply.
/// </summary>
/// <param name="Status">The status the reconciler applies.</param>
/// <param name="Concern">A note about the reading, for the service's notes only.</param>
internal sealed record BtcPayStatusReading(
    GatewayPaymentStatus Status,
    BtcPayStatusConcern Concern = BtcPayStatusConcern.None);
