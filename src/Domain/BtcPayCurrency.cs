namespace Renrelia.Hostpanel.Plugins.BtcPay.Domain;

/// <summary>
/// A currency, by its ISO 4217 codes.
/// </summary>
/// <param name="Alpha">The ISO 4217 three-letter code, e.g. <c>USD</c>.</param>
/// <param name="Numeric">The ISO 4217 numeric code, e.g. <c>840</c>. Carried as text because it keeps its leading zeros.</param>
internal sealed record BtcPayCurrency(string Alpha, string Numeric);
